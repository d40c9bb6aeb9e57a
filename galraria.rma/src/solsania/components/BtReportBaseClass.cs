/*
 * Provides a base web control for reports. It reads report parameters from the request: dates
 * default to the last three months, Period and Organisation fall back to fixed defaults, and
 * Arg1–Arg4 are copied in OnLoad. It also offers shared helpers that derived reports call while
 * rendering: minute formatting, OPTIONS/FILTER checks, status-list lookup, ticket-grid row
 * styling, and HTML and PDF letterheads. PDF output relies on the protected style fields and
 * myPdf, which PdfStandardFormat fills in. It must therefore run before those fields or MakeCell
 * with those fonts are used.
 */
using System;
using System.Data;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Globalization;
using CalsaVia;
using galraria.rma;

using iTextSharp.text.html.simpleparser;
using iTextSharp.text;
using iTextSharp.text.pdf;

// BtReportBaseClass

namespace solsania.components
{
	/// <summary>
	/// All the common stuff for custom reports.
	/// All custom reports derive from this class
	/// </summary>
	[DefaultProperty("Text"),
	ToolboxData("<{0}:BtReportBaseClass runat=server></{0}:BtReportBaseClass>")]

	// this class makes life easier for some standard common operations that
	// all the reports need by setting some defaults and capturing values from the URL
	public class BtReportBaseClass : WebControl
	{
		/// <summary>
		/// Arg1–Arg4 stay empty unless markup sets them or OnLoad finds the matching query-string
		/// parameter.
		/// </summary>
		private string _arg1 = "";
		private string _arg2 = "";
		private string _arg3 = "";
		private string _arg4 = "";
		private string _states = "";
		/// <summary>
		/// The StartDate/EndDate getters read the query string, not these fields; they only
		/// overwrite them when a date is supplied.
		/// </summary>
		private DateTime _start;
		private DateTime _end;
		private string _callId = "";
		private string _clientList = "";
		private string _siteList = "";
		private string _client = "0";
		private string _site = "0";
		private string _xAxisName = "";
		private string _yAxisName = "";
		private string _series1Name = "";
		private string _series2Name = "";
		private string _showLegend = "";
		private string _showMarks = "";
		private string _reportTitle = "";

		/// <summary>
		/// These PDF style fields stay null until PdfStandardFormat runs, except tableHeaderColour,
		/// which has an initialiser.
		/// </summary>
		protected iTextSharp.text.Paragraph spacer;
		protected iTextSharp.text.Color tableHeaderColour = new iTextSharp.text.Color(29, 118, 89); // dark green
		protected iTextSharp.text.Font tableHeaderFont;
		protected iTextSharp.text.Color subHeaderColour;
		protected iTextSharp.text.Font subHeaderFont;
		protected iTextSharp.text.Color cellColour;
		protected iTextSharp.text.Font cellFont;
		protected iTextSharp.text.Document myPdf;
		/// <summary>
		/// Usable text width of the page: page width minus the left and right margins, computed in
		/// PdfStandardFormat.
		/// </summary>
		protected float pageWidthPoints;

		// generics ==========================================

		public PageMode UseMode
		{
			get { return PageContext.Mode; }
		}

		public PageCommon PageContext
		{
			// The cast throws if the hosting page is not a PageCommon, so UseMode and PageContext
			// only work on such pages.
			get { 	PageCommon thisCommonPage = (PageCommon)this.Page.Page;
				return thisCommonPage;
			}
		}

		// generic for all controls

		public string S1Name
		{
			get { return _series1Name; }
			// Single quotes are removed on assignment, e.g. "Agent's calls" is stored as "Agents
			// calls".
			set { _series1Name = value.Replace("'",""); }
		}

		public string S2Name
		{
			get { return _series2Name; }
			set { _series2Name = value.Replace("'",""); }
		}

		public string ShowLegend
		{
			// Upper-cased on read, so callers can compare against upper-case literals however the
			// attribute was written.
			get { return _showLegend.ToUpper(); }
			set { _showLegend = value; }
		}

		public string ShowMarks
		{
			get { return _showMarks.ToUpper(); }
			set { _showMarks = value; }
		}

		public string XAxisName
		{
			get { return _xAxisName; }
			set { _xAxisName = value; }
		}

		public string YAxisName
		{
			get { return _yAxisName; }
			set { _yAxisName = value; }
		}

		public string ShowStates
		{
			get { return _states; }
			set { _states = value; }
		}

		public string ClientList
		{
			get { return _clientList; }
			set { _clientList = value; }
		}

		public string SiteList
		{
			get { return _siteList; }
			set { _siteList = value; }
		}

		public string Arg1
		{
			get { return _arg1; }
			set { _arg1 = value; }
		}

		public string Arg2
		{
			get { return _arg2; }
			set { _arg2 = value; }
		}

		public string Arg3
		{
			get { return _arg3; }
			set { _arg3 = value; }
		}

		public string Arg4
		{
			get { return _arg4; }
			set { _arg4 = value; }
		}

		public string Period
		{
			get
			{
				// Falls back to "MONTH" when the query string has no Period; any supplied value is
				// returned unchecked.
				string period = "MONTH";
				if (HttpContext.Current.Request.QueryString["Period"] != null)
					period = HttpContext.Current.Request.QueryString["Period"].ToString();
				return period;
			}

			set { _client = value;}
		}

		public string Organisation
		{
			get
			{
				// Falls back to "ALL" when no Organisation parameter is present.
				string org = "ALL";
				if (HttpContext.Current.Request.QueryString["Organisation"] != null)
					org = HttpContext.Current.Request.QueryString["Organisation"].ToString();
				return org;
			}

			set { _client = value;}
		}

		public int CallId
		{
		  get
		  {
			  // An absent value, or one Utils.IsNumeric rejects, yields 0, e.g. CallId=abc returns
			  // 0 while CallId=42 returns 42.
			  string id = "0";
			  if (HttpContext.Current.Request.QueryString["CallId"] != null)
				  id = HttpContext.Current.Request.QueryString["CallId"].ToString();
			  if (!Utils.IsNumeric(id)) id = "0";
			  return Convert.ToInt32 (id);
		  }

			set { _callId = value.ToString(); }
		}

		public string Customer
		{
			get
			{
				// Falls back to "ALL" when no Customer parameter is present.
				string cust = "ALL";
				if (HttpContext.Current.Request.QueryString["Customer"] != null)
					cust = HttpContext.Current.Request.QueryString["Customer"].ToString();
				return cust;
			}

			set { _site = value;}
		}

		public DateTime StartDate
		{
		  get
		  {
				if (HttpContext.Current.Request.QueryString["Start"] != null)
				{
					string date = HttpContext.Current.Request.QueryString["Start"].ToString();
					// Parsing uses en-US month-first order regardless of server culture.
					// NoCurrentDateDefault makes a time-only string resolve to day one of year one
					// rather than today. A malformed value throws FormatException to the caller.
					_start = DateTime.Parse( date, new CultureInfo("en-US", true),DateTimeStyles.NoCurrentDateDefault);
					return _start;
				}
				// Without Start, the range begins three months before the current server time,
				// recomputed on every read.
				return DateTime.Now.AddMonths(-3);
		  }

			set { _start = value; }
		}

		public DateTime EndDate
		{
		  get
		  {
				if (HttpContext.Current.Request.QueryString["End"] != null)
				{
					string date = HttpContext.Current.Request.QueryString["End"].ToString();
					_end = DateTime.Parse( date, new CultureInfo("en-US", true),DateTimeStyles.NoCurrentDateDefault);
					return _end;
				}
				// Without End, the range ends at the current moment, so separate reads can differ
				// slightly.
				return DateTime.Now;
		  }

			set { _end = value; }
		}

		/// <summary>
		/// Turns a signed minute count into text: 0 gives "0", 125 gives "2h 5m", -90 gives "-1h
		/// 30m", 1 gives "1 Min" and 45 gives "45 Mins".
		/// </summary>
		protected string FormatHHMM(int Minutes)
		{
			if (Minutes == 0) return "0";
			string ret = "";
			if (Minutes < 0)
			{
				ret = "-";
				// Math.Abs throws OverflowException for int.MinValue.
				Minutes = Math.Abs(Minutes);
			}

			double hours = Math.Floor(Minutes / 60d);
			int mins = Minutes % 60;
			if (hours == 0 && mins == 0) return "-";
			else if (hours > 0)
				return ret + hours.ToString() + "h " + mins.ToString() + "m";
			else if (mins == 1)
				return ret + mins.ToString() + " Min";
			else
				return ret + mins.ToString() + " Mins";
		}

		/// <summary>
		/// Request[...] searches query string, form, cookies and server variables in turn, so a
		/// posted form can also supply OPTIONS; matching is delegated to Utils.Contains with the
		/// option first.
		/// </summary>
		protected bool HasOption(string option)
		{
			if (HttpContext.Current.Request["OPTIONS"] == null) return false;
			string opts = HttpContext.Current.Request["OPTIONS"].ToString();
			return Utils.Contains (option,opts);
		}

		/// <summary>
		/// Raw FILTER value from the same combined request collection, or an empty string when
		/// absent.
		/// </summary>
		protected string StatusFilter
		{
			get {
				if (HttpContext.Current.Request["FILTER"] != null)
					return HttpContext.Current.Request["FILTER"].ToString();
				return "";
			}
		}

		protected bool HasFilter(string option)
		{
			if (HttpContext.Current.Request["FILTER"] == null) return false;
			string value = HttpContext.Current.Request["FILTER"].ToString();
			return Utils.Contains (option,value);
		}

		protected string ReportTitle
		{
			get { return _reportTitle; }
			set { _reportTitle = value; }
		}

		/// <summary>
		/// Filter codes are tested in a fixed order and the first one HasFilter accepts wins.
		/// JOBS-ACTIV and JOBS-ALLOC both give the OPEN category list. Category lookups return a
		/// comma-joined list from TicketStatus.xml. When no code matches, the result is an empty
		/// string.
		/// </summary>
		protected string GenerateStatusList()
		{
			// get status
			string openFilterStatus = "";
			if (HasFilter ("JOBS-ACTIV"))
				openFilterStatus = BtDropDownGeneric.ItemsInCategory ("TicketStatus.xml", "OPEN", ",");
			else if (HasFilter ("JOBS-NEW"))
				openFilterStatus = "NEW";
			else if (HasFilter ("JOBS-ALL"))
				openFilterStatus = "ALL";
			else if (HasFilter ("JOBS-ALLOC"))
				openFilterStatus = BtDropDownGeneric.ItemsInCategory ("TicketStatus.xml", "OPEN", ",");
			else if (HasFilter ("JOBS-CLOSE"))
				openFilterStatus = BtDropDownGeneric.ItemsInCategory ("TicketStatus.xml", "CLOSED", ",");
			else if (HasFilter ("RMA-ACTIV"))
				openFilterStatus = BtDropDownGeneric.ItemsInCategory ("TicketStatus.xml", "RMAOPEN", ",");
			else if (HasFilter ("RMA-CLOSE"))
				openFilterStatus = BtDropDownGeneric.ItemsInCategory ("TicketStatus.xml", "RMACLOSED", ",");
			else if (HasFilter ("JOBS-ESC"))
				openFilterStatus = "ESC";
			else if (HasFilter ("JOBS-DEF"))
				openFilterStatus = "DEFERRED";
			return openFilterStatus;
		}

		/// <summary>
		/// Meant as an ItemDataBound handler for ticket grids. It needs SEVERITY, TICKET_STATUS and
		/// CATEGORY in each bound row and at least seven cells per item, because it rewrites cells
		/// 2, 3, 5 and 6 by position.
		/// </summary>
		protected void standardTicketReport_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			switch (e.Item.ItemType)
			{
				// These item types carry no data row, so the DataRowView cast below would not
				// apply.
				case ListItemType.Header:
				case ListItemType.Separator:
				case ListItemType.Footer:
					return;
			}

			// Any failure, such as a missing column or too few cells, is swallowed. The rest of
			// that row's formatting is then skipped, but binding continues.
			try
			{
				DataRowView dataRow = (DataRowView) e.Item.DataItem;
				string severity = dataRow.Row["SEVERITY"].ToString();
				// Severity values "10", "20" and "30" each tint the row and replace cell 6 with
				// the matching label from TicketPriority.xml; any other value keeps the row colour
				// and shows "?".
				switch (severity)
				{
					case "10": e.Item.BackColor = System.Drawing.Color.FromArgb(212,255,212);
						e.Item.Cells[6].Text = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml","10");
						break;
					case "20": e.Item.BackColor = System.Drawing.Color.FromArgb(255,255,168);
						e.Item.Cells[6].Text = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml","20");
						break;
					case "30": e.Item.BackColor = System.Drawing.Color.FromArgb(255,212,212);
						e.Item.Cells[6].Text = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml","30");
						break;
					default:
						e.Item.Cells[6].Text = "?";
						break;
				}

				string ticketStatus = dataRow.Row["TICKET_STATUS"].ToString();
				e.Item.Cells[3].Text = BtDropDownGeneric.LabelFromXmlFile("TicketStatus.xml",ticketStatus);

				// After this lookup, cell 2 text longer than 60 characters is cut to 60 and " ..."
				// is appended, so a 61-character text becomes 64 characters.
				string ticketCategory = dataRow.Row["CATEGORY"].ToString();
				e.Item.Cells[5].Text = BtDropDownGeneric.LabelFromXmlFile("TicketClassification.xml",ticketCategory);

				// shorten text is too long
				if (e.Item.Cells[2].Text.Length > 60)
					e.Item.Cells[2].Text = e.Item.Cells[2].Text.Substring(0,60) + " ...";

			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Renders a two-cell table. The left 60% cell holds the recipient address for the given
		/// client and site: bottom-aligned, preceded by three breaks, with newlines turned into
		/// &lt;BR&gt;. The right 40% cell holds the current login's own address, a blank line and
		/// today's date in the user's time zone.
		/// </summary>
		protected void GenerateLetterhead(HtmlTextWriter output,int ClientId, int SiteId)
		{
			try
			{
				string fromAddress = UserDatabase.GetAddressForSite(Utils.CurrentLogin,Utils.CurrentLogin.ClientId, Utils.CurrentLogin.SiteId);
				string toAddress = UserDatabase.GetAddressForSite(Utils.CurrentLogin,ClientId, SiteId);
				fromAddress = fromAddress + "<br>";
                fromAddress = fromAddress + "<br>" + Utils.AdjustToUserTimeZone(DateTime.Now).Date.ToLongDateString();

				System.Web.UI.WebControls.Table letterHead = new System.Web.UI.WebControls.Table();
				letterHead.CssClass = "ReportLetterHead";
				letterHead.Width = Unit.Percentage(100);

				TableRow tr = new TableRow();
				TableCell toCell = new TableCell();
				toCell.Width = Unit.Percentage(60);
				toCell.CssClass = "ReportLetterhead";
				toCell.VerticalAlign = VerticalAlign.Bottom;
				toCell.Text = "<br><br><br>" + toAddress.Replace("\n","<BR>");
				TableCell fromCell = new TableCell();
				fromCell.Width = Unit.Percentage(40);
				fromCell.CssClass = "ReportLetterhead";
				fromCell.VerticalAlign = VerticalAlign.Top;
				fromCell.Text = fromAddress;
				tr.Cells.Add (toCell);
				tr.Cells.Add (fromCell);
				letterHead.Rows.Add (tr);


				TableRow spacerLine = new TableRow();
				spacerLine.Cells.Add (new TableCell());
				spacerLine.Cells.Add (new TableCell());
				// The 20-pixel height applies to the whole letterhead table; the empty two-cell
				// row just follows the address row.
				letterHead.Height = Unit.Pixel(20);
				letterHead.Rows.Add (spacerLine);
                letterHead.RenderControl(output);

			}
			catch (Exception)
			{
				// Any failure, such as an address lookup error, renders a fixed error text in
				// place of the letterhead instead of aborting the report.
				Literal errorLine = new Literal();
				errorLine.Text = "ERROR Generating letterhead";
				errorLine.RenderControl(output);
			}
		}

		/// <summary>
		/// Wraps the grid in a one-cell ReportOutline table with zero spacing and padding and
		/// renders it at once. Adding the grid to the cell removes it from any control collection
		/// it was in.
		/// </summary>
		protected void RenderReportBody(HtmlTextWriter output, BtReportDataGrid grid)
		{
			//begin outlined results table;
			System.Web.UI.WebControls.Table OutlineTable = new System.Web.UI.WebControls.Table();
			OutlineTable.CssClass = "ReportOutline";
			OutlineTable.CellSpacing = 0;
			OutlineTable.CellPadding = 0;

			TableRow OuterOneColumn = new TableRow();
			TableCell OuterOneCell = new TableCell();

			OuterOneColumn.Controls.Add (OuterOneCell);
			OutlineTable.Controls.Add (OuterOneColumn);

			OuterOneCell.Controls.Add (grid);
			OutlineTable.RenderControl(output);
		}

		/// <summary>
		/// Runs after markup attributes are applied, so query-string Arg1–Arg4 override them, while
		/// absent parameters keep the earlier values.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (HttpContext.Current.Request.QueryString["Arg1"] != null)
				Arg1 = HttpContext.Current.Request.QueryString["Arg1"].ToString();
			if (HttpContext.Current.Request.QueryString["Arg2"] != null)
				Arg2 = HttpContext.Current.Request.QueryString["Arg2"].ToString();
			if (HttpContext.Current.Request.QueryString["Arg3"] != null)
				Arg3 = HttpContext.Current.Request.QueryString["Arg3"].ToString();
			if (HttpContext.Current.Request.QueryString["Arg4"] != null)
				Arg4 = HttpContext.Current.Request.QueryString["Arg4"].ToString();
		}

		// BuildFramework.pdf === 4.2.3 Adding PDF generation to Web Controls ===========

		protected void PdfStandardFormat()
		{
			// Builds the fonts, colours and a landscape A4 Document shared by PDF output.
			// Exceptions are swallowed, so a failure leaves later fields null and only shows up
			// when they are used.
			try
			{
			spacer = new iTextSharp.text.Paragraph();
			spacer.SpacingAfter = 5f;
			spacer = new iTextSharp.text.Paragraph();

			tableHeaderColour = new iTextSharp.text.Color(29, 118, 89);
      tableHeaderFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 12f, iTextSharp.text.Font.NORMAL, new iTextSharp.text.Color(255, 255, 255));
      subHeaderColour = new iTextSharp.text.Color(255, 255, 204);
      subHeaderFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 10f, iTextSharp.text.Font.BOLD, new iTextSharp.text.Color(51, 102, 0));
      cellColour = new iTextSharp.text.Color(System.Drawing.Color.Transparent);
      cellFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 8f, iTextSharp.text.Font.NORMAL, new iTextSharp.text.Color(System.Drawing.Color.Black));
			myPdf = new Document(iTextSharp.text.PageSize.A4.Rotate());
			// Rotated A4 has its long side as width, so this is the long side minus both margins.
			pageWidthPoints = myPdf.PageSize.Width - myPdf.LeftMargin - myPdf.RightMargin;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds a borderless three-column table with relative widths 40/30/30 and adds it as a
		/// single cell spanning output. Sender lines fill the right column first, then recipient
		/// lines fill the left column. Each line gets its own row, with the other two cells blank,
		/// and a full-width empty row closes the table.
		/// </summary>
		protected void GenerateLetterhead(iTextSharp.text.pdf.PdfPTable output, int ClientId, int SiteId)
		{
			iTextSharp.text.Color borderColour = new iTextSharp.text.Color (System.Drawing.Color.Transparent);
			iTextSharp.text.pdf.PdfPTable letterHead = new iTextSharp.text.pdf.PdfPTable (3);
			letterHead.SetWidths (new float[] {40,30,30});
			// Any failure skips the letterhead entirely, since output.AddCell is only reached
			// after every row is built.
			try
			{
				Regex r = new Regex("\n|<br>|<br/>", RegexOptions.IgnoreCase);
				// The "\n\n" yields an empty entry before the date, e.g. a two-line address splits
				// into four rows: two address lines, a blank, then the date.
				string[] fromAddress = r.Split (UserDatabase.GetAddressForSite(Utils.CurrentLogin,Utils.CurrentLogin.ClientId, Utils.CurrentLogin.SiteId) + "\n\n" + Utils.AdjustToUserTimeZone(DateTime.Now).Date.ToLongDateString() );
				string[] toAddress = r.Split (  UserDatabase.GetAddressForSite(Utils.CurrentLogin,ClientId, SiteId) );
				for (int tmp = 0 ; tmp < 2 ; tmp++ )
				{
					int useMax = (tmp==0) ? fromAddress.Length : toAddress.Length;
					for ( int i = 0 ; i < useMax ; i++ )
					{
						// Address text is HTML-decoded because PDF phrases show entities such as
						// &amp; literally.
						Phrase addPhrase = new Phrase ( (tmp==0) ? "" : HttpUtility.HtmlDecode(toAddress[i]) );
						iTextSharp.text.pdf.PdfPCell c1 = new iTextSharp.text.pdf.PdfPCell(addPhrase);
						c1.BackgroundColor = borderColour;
						c1.Border = 0;
						letterHead.AddCell (c1);
						iTextSharp.text.pdf.PdfPCell emptyMiddleCell = new iTextSharp.text.pdf.PdfPCell();
						emptyMiddleCell.BackgroundColor = borderColour;
						emptyMiddleCell.Border = 0;
						letterHead.AddCell (emptyMiddleCell);
						Phrase addPhrase2 = new Phrase ( (tmp==0) ? HttpUtility.HtmlDecode(fromAddress[i]) : "" );
						iTextSharp.text.pdf.PdfPCell c2 = new iTextSharp.text.pdf.PdfPCell(addPhrase2);
						c2.BackgroundColor = borderColour;
						c2.Border = 0;
						letterHead.AddCell (c2);
					}
				}

				iTextSharp.text.pdf.PdfPCell spacer = new iTextSharp.text.pdf.PdfPCell();
				spacer.Colspan = 3;
				spacer.BackgroundColor = borderColour;
				spacer.Border = 0;
				letterHead.AddCell (spacer);

				iTextSharp.text.pdf.PdfPCell cell = new iTextSharp.text.pdf.PdfPCell( letterHead );
				cell.BackgroundColor = borderColour;
				cell.Border = 0;
				// AbsoluteWidths has one entry per column of output, so the nested table spans the
				// full row.
				cell.Colspan = output.AbsoluteWidths.Length;
				output.AddCell(cell);

			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns a borderless cell with the given background and font; a null font here usually
		/// means PdfStandardFormat has not run.
		/// </summary>
		protected PdfPCell MakeCell( string cellText, iTextSharp.text.Color useColor, iTextSharp.text.Font useFont )
		{
			// cell can only contain phrase not a String
			PdfPCell rslt = new PdfPCell(new Phrase ( cellText, useFont ));
			rslt.BackgroundColor = useColor;
			rslt.Border = 0;
			return rslt;
		}
	}
}
