/*
 * Renders a read-only matrix of ticket states for each user authority. BtDisplayJobStates makes
 * one BtDisplayJobStateForUserAuth per row of UserAuthoritySettings.xml. Each of those lists the
 * classifications from TicketClassification.xml and, under each one, the TicketStatus.xml statuses
 * that match both the classification and the authority. Every listed status becomes a
 * BtDisplayJobStateForJobClass strip with one cell per distinct status value, and a default-built
 * strip draws the icon header instead. Everything is built at render time, and errors are logged
 * and rethrown.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

namespace solsania.components
{

	/// <summary>
	/// Draws one strip for a single status row, or the column header, depending on Value.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:BtDisplayJobStateForJobClass runat=server></{0}:BtDisplayJobStateForJobClass>")]
	public class BtDisplayJobStateForJobClass : WebControl, INamingContainer
	{
		private DataRowView _theDataView;
		public DataRowView TheDataView {
			get { return _theDataView;  }
			set { _theDataView = value; }
		}
		/// <summary>
		/// These fields are copied from a TicketStatus row. When the default constructor is used
		/// they stay empty, apart from Value.
		/// </summary>
		public string Authority = "";
		public string Value = "";
		public string Category = "";
		public string Label = "";
		public string Qualifier = "";
		public string Qualifier2 = "";
	
		public BtDisplayJobStateForJobClass()  {
			// "DoHeader" is the marker Render checks, so any strip whose Value equals it draws the
			// header.
			Value = "DoHeader";
		}
		
		public BtDisplayJobStateForJobClass(DataRowView userAuth) {
			TheDataView = userAuth;
			try {
				// A null row or missing column is logged, not thrown. Fields read before the
				// failure keep their values, the rest stay empty, and the strip still renders.
				if (userAuth==null) { throw new Exception("userAuth parameter is null"); }
				Authority   = TheDataView["authority"].ToString();
				Value       = TheDataView["value"].ToString();
				Category    = TheDataView["category"].ToString();
				Label       = TheDataView["label"].ToString();
				Qualifier   = TheDataView["qualifier"].ToString();
				Qualifier2  = TheDataView["qualifier2"].ToString();
			} catch (Exception ex) {
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDisplayJobStateForJobClass(userAuth) " + ex.Message);
			}
		}

		protected override void Render(HtmlTextWriter output) {
			// Nothing is written while the control is disabled.
			if (Enabled) {
				if (Value=="DoHeader") { ShowHeader(output); }  else { ShowState(output); }
			}
		}
		private void ShowState(System.Web.UI.HtmlTextWriter output) {
			try {
				Table t0 = new Table();
				t0.CellPadding = 0;
				t0.CellSpacing = 0;
				t0.BorderWidth = 0;
                TableRow r0 = new TableRow();
				// The first cell shows this status's own value in red, with its label as tooltip.
				TableCell c0 = new TableCell();
				c0.Height = Unit.Pixel(14);
				c0.Style.Add("font-size", "xx-small");
				c0.Style.Add("color", "red");
				c0.VerticalAlign= VerticalAlign.Top;
				c0.Width = Unit.Pixel(100);
				c0.ToolTip= Label;
				c0.Text  =  Value;
				r0.Cells.Add(c0);
				t0.Rows.Add(r0);
				// hm records status values that already have a column. A value repeated in
				// TicketStatus.xml therefore gets one cell, at its first occurrence, which keeps
				// this strip aligned with the header built the same way.
				System.Collections.Hashtable hm = new System.Collections.Hashtable();
				DataView xml = galraria.rma.Utils.OpenXmlFile("TicketStatus.xml", "domain");
				foreach (DataRowView drv in xml) {
					if (!hm.ContainsKey(drv["Value"].ToString())) {
						c0 = new TableCell(); 
						c0.Width = Unit.Pixel(30);
						c0.VerticalAlign= VerticalAlign.Top;
						c0.HorizontalAlign = HorizontalAlign.Center;
						c0.Style.Add("font-size", "xx-small");
						// A column shows the category letter when Utils.Contains accepts that
						// column's status value against Qualifier, or when Qualifier is empty.
						// Otherwise it shows an orange "-".
						if (galraria.rma.Utils.Contains(drv["Value"].ToString(), Qualifier) || Qualifier=="") {
							c0.ToolTip = Category;
							// Category is the same for every column of one strip, so all accepted
							// columns show one letter. For example, "RMAOPEN" gives a bold orange
							// "O", and an unlisted category gives a bold "?" in the default
							// colour.
							switch (Category)  {
								case "OPEN":  
									c0.Text  = "O";
									c0.Style.Add("font-weight", "bold");
									c0.ForeColor  = Color.DarkBlue;
									break;
								case "RMAOPEN":  
									c0.Text  = "O";
									c0.Style.Add("font-weight", "bold");
									c0.ForeColor  = Color.Orange;
									break;
								case "CLOSED":  
									c0.Text  = "C";
									c0.Style.Add("font-weight", "bold");
									c0.ForeColor  = Color.DarkGreen;
									break;
								case "RMACLOSED":  
									c0.Text  = "C";
									c0.Style.Add("font-weight", "bold");
									c0.ForeColor  = Color.DarkGreen;
									break;
								case "DELETED":  
									c0.Text  = "X";
									c0.Style.Add("font-weight", "bold");
									c0.ForeColor  = Color.Black;
									break;
								default:
									c0.Text  = "?";
									c0.Style.Add("font-weight", "bold");
									break;
							}
						} else {
							c0.Text  = "-";
							c0.Style.Add("font-weight", "bold");
							c0.ForeColor  = Color.Orange;
						}
						r0.Cells.Add(c0);
						hm[drv["Value"].ToString()] = "X";
					}					
				}
				t0.RenderControl(output);
			}
			catch (Exception ex)	
			{ 
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDisplayJobStateForUserAuth.ShowState " + ex.Message);
				// Logged and rethrown, so a render failure reaches the page.
				throw; 
			}
		}
		/// <summary>
		/// Uses the same column scheme and de-duplication as ShowState, but each column shows the
		/// status icon with its quoted label as tooltip.
		/// </summary>
		private void ShowHeader(System.Web.UI.HtmlTextWriter output) {
			try {
				Table t0 = new Table();
				t0.CellPadding = 0;
				t0.CellSpacing = 0;
				t0.BorderWidth = 0;
                TableRow r0 = new TableRow();
				TableCell c0 = new TableCell();
				c0.Height = Unit.Pixel(14);
				c0.Style.Add("font-size", "xx-small");
				c0.Style.Add("color", "gray");
				c0.VerticalAlign= VerticalAlign.Top;
				c0.Width = Unit.Pixel(100);
				c0.ToolTip= "";
				c0.Text  =  "Visible With";
				r0.Cells.Add(c0);
				
				System.Collections.Hashtable hm = new System.Collections.Hashtable();
				DataView xml = galraria.rma.Utils.OpenXmlFile("TicketStatus.xml", "domain");
				foreach (DataRowView drv in xml) {
					if (!hm.ContainsKey(drv["Value"].ToString())) {
						c0 = new TableCell(); 
						c0.Width = Unit.Pixel(30);
						c0.VerticalAlign= VerticalAlign.Top;
						c0.HorizontalAlign = HorizontalAlign.Center;
						c0.Style.Add("font-size", "xx-small");
						c0.Text  =  galraria.rma.Utils.ShowCommonImage(this.Page as PageCommon, "icon_status", drv["Value"].ToString() + ".gif", "");
						c0.ToolTip = "\"" + BtDropDownGeneric.LabelFromXmlFile("TicketStatus.xml", drv["value"].ToString()) + "\"";
						r0.Cells.Add(c0);
						hm[drv["Value"].ToString()] = "X";
					}					
				}
				t0.Rows.Add(r0);
				t0.RenderControl(output);
			}
			catch (Exception ex)	
			{ 
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDisplayJobStateForUserAuth.ShowState " + ex.Message);
				throw; 
			}
		}
	}

	[DefaultProperty("Text"), ToolboxData("<{0}:BtDisplayJobStateForUserAuth runat=server></{0}:BtDisplayJobStateForUserAuth>")]
	public class BtDisplayJobStateForUserAuth : WebControl, INamingContainer
	{
		private DataRowView _theDataView;
		/// <summary>
		/// Set only by the two-argument constructor, and passed to ShowCommonImage for the status
		/// icons.
		/// </summary>
		private PageCommon pageContext;

		public DataRowView TheDataView {
			get { return _theDataView;  }
			set { _theDataView = value; }
		}
		public string Authority = "";
		public string Value = "";
		public string Category = "";
		public string Label = "";
		public string Qualifier = "";
	
		public BtDisplayJobStateForUserAuth() { }
		
		public BtDisplayJobStateForUserAuth(PageCommon page, DataRowView userAuth) {
			TheDataView = userAuth;
			pageContext = page;
			try {
				// Copies five columns (no qualifier2), with the same log-and-continue handling as
				// the strip constructor.
				if (userAuth==null) { throw new Exception("userAuth parameter is null"); }
				Authority = TheDataView["authority"].ToString();
				Value     = TheDataView["value"].ToString();
				Category  = TheDataView["category"].ToString();
				Label     = TheDataView["label"].ToString();
				Qualifier = TheDataView["qualifier"].ToString();
			} catch (Exception ex) {
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDisplayJobStateForUserAuth(userAuth) " + ex.Message);
			}
		}

		protected override void Render(HtmlTextWriter output) {
			if (Enabled) {
				ShowState(output); 
			}
		}
		private void ShowState(System.Web.UI.HtmlTextWriter output) {
			try {
				Table t0 = new Table();
				t0.Width  = 800;
				t0.CellSpacing = 0;
				t0.CellSpacing = 1;
				t0.CssClass = "StateTable";
				t0.ID       = "StateTable";
				
				// title row
				TableRow r0 = new TableRow();
				t0.Rows.Add(r0);
				
				TableCell c0 = new TableCell();  
				c0.ColumnSpan = 3;
				c0.BackColor = Color.LightGreen;
				c0.Height  = 10;
				c0.Style.Add("font-weight", "bold");
				// The title row names the authority, for example Label "Engineer" and Value "E"
				// give "Engineer (E)".
				c0.Text    = Label + " (" + Value + ")";
				c0.Height = Unit.Pixel(20);
				c0.VerticalAlign= VerticalAlign.Bottom;
				r0.Cells.Add(c0);

// iterate all classifications
bool hideFlag = false;

// hideFlag turns true once any shown status carries a classification qualifier, and it is never
// reset between classifications.
DataView xmlClassifications = galraria.rma.Utils.OpenXmlFile("TicketClassification.xml", "domain");
foreach (DataRowView drvClass in xmlClassifications) {
// The status file is reopened for each classification, giving a fresh view to iterate.
DataView xmlStatus = galraria.rma.Utils.OpenXmlFile("TicketStatus.xml", "domain");
string Classification = drvClass["label"].ToString();
		r0 = new TableRow();
		// The spacer cell sits in the classification title row and spans the header and status
		// rows below it.
		TableCell cSpacer = new TableCell();  cSpacer.BackColor = Color.LightBlue;
		cSpacer.Width = Unit.Pixel(20);
		cSpacer.Text ="&nbsp;";
		r0.Cells.Add(cSpacer);
		TableCell cTitle = new TableCell();  cTitle.BackColor = Color.LightBlue;
		cTitle.Text = "Classification " + Classification;
		cTitle.ColumnSpan =2;
		r0.Cells.Add(cTitle);
		
		t0.Rows.Add(r0);

		r0 = new TableRow();
		c0 = new TableCell();  c0.BackColor = Color.LightBlue;
		c0.Width = Unit.Pixel(10);
		c0.Text ="";
		r0.Cells.Add(c0);

		c0 = new TableCell();  c0.BackColor = Color.GhostWhite;
		c0.Width = Unit.Percentage(100);
		// A default-built strip draws the icon header under the classification title.
		BtDisplayJobStateForJobClass bs1 = new BtDisplayJobStateForJobClass();
		c0.Controls.Add(bs1);
		r0.Cells.Add(c0);

		t0.Rows.Add(r0);

// Starts at 2 for the title and header rows, then adds one per status row, so three kept statuses
// give a span of 5.
int rowSpan = 2;
foreach (DataRowView drv in xmlStatus) {
	// qualifier2 limits a status to classifications, and authority limits it to user authorities.
	// An empty value means no limit.
	string statusQ = drv["qualifier2"].ToString();
	string statusA = drv["authority"].ToString();
	// filter on classification	
	if (galraria.rma.Utils.Contains(Classification, statusQ) || statusQ=="") {

		if (statusQ!="") { hideFlag = true; }

		// filter on authority level
		if (galraria.rma.Utils.Contains(Value, statusA) || statusA == "") {
		rowSpan++;
		r0 = new TableRow();
		c0 = new TableCell();  c0.BackColor = Color.LightBlue;
		c0.Width = Unit.Pixel(10);
		c0.Text = galraria.rma.Utils.ShowCommonImage(this.pageContext, "icon_status", drv["value"].ToString() + ".gif", "");;
		r0.Cells.Add(c0);

		c0 = new TableCell();  c0.BackColor = Color.GhostWhite;
		c0.Width = Unit.Percentage(100);
		// Each kept status gets its own strip built from its TicketStatus row, so the strip's
		// Qualifier and Category are that status's own.
		BtDisplayJobStateForJobClass bs = new BtDisplayJobStateForJobClass(drv); 
		c0.Controls.Add(bs);
		r0.Cells.Add(c0);
		
		t0.Rows.Add(r0); 
		}
	}
}
		// update the rowspan of the Classification/State/All
		cSpacer.RowSpan    = rowSpan ;  
		// If no status so far had a classification qualifier, classifications are treated as
		// irrelevant: the title is replaced and the loop stops after this block. Because hideFlag
		// is never reset, this stop can only happen after the first classification.
		if (!hideFlag) { 
			cTitle.Text    = "Classification (Qualifer) is set to ALL in all cases";
			break;
		}
}

				t0.RenderControl(output);				
			} catch (Exception ex) {
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDisplayJobStateForUserAuth.ShowState " + ex.Message);
				throw;
			}
		}
	}

	[ToolboxData("<{0}:BtDisplayJobStates runat=server></{0}:BtDisplayJobStates>"), DefaultProperty("Text")]
	public class BtDisplayJobStates : WebControl, INamingContainer
	{
		protected override void Render(HtmlTextWriter output) 
		{
			if (Enabled) { ShowStates(output); }
		}
		private void ShowStates(System.Web.UI.HtmlTextWriter output) 
		{
			try {
				// p is null when the hosting page is not a PageCommon. Each authority block passes
				// it on to ShowCommonImage.
				PageCommon p = this.Page.Page as PageCommon;
				DataView xml = galraria.rma.Utils.OpenXmlFile("UserAuthoritySettings.xml", "domain");
				Table t0 = new Table();
				t0.Width = 800;
				t0.BorderWidth = 0;
				t0.CellPadding = 0;
				t0.CellSpacing = 0;
				// One row per authority setting, each holding that authority's own classification
				// matrix.
				foreach (DataRowView drv in xml) {
					TableRow r0 = new TableRow();
					TableCell c0 = new TableCell(); 
					r0.Cells.Add(c0);
					BtDisplayJobStateForUserAuth bs0 = new BtDisplayJobStateForUserAuth(p, drv);
					c0.Controls.Add(bs0);
					t0.Rows.Add(r0);
				}
				t0.RenderControl(output);
			} catch (Exception ex) {
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtDisplayJobStates.ShowStates " + ex.Message);
				throw;
			}
		}
	}
}
