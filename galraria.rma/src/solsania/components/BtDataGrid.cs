/*
 * Extends the standard data grid with per-column read permissions, a rebuilt pager row and a
 * direct page jump box. On load, each column implementing ICalsaViaControl is shown only if
 * GuiLoader grants it 'R', and gets a default DataField when it has none. On item data binding,
 * every such column has its OnDataBinding called. When the pager row is created, its links are
 * moved into a new table with a page count and a BtPageGotoButton, whose Click leads through
 * OnPageGotoIndexChanged to OnPageIndexChanged, which sets CurrentPageIndex. The hosting page must
 * be a PageCommon for PageContext and UseMode to work.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using galraria.rma.SolsaNiaClasses.JavaScript;

namespace solsania.components
{
	/// <summary>
	/// Data grid with a custom pager and a direct page jump.
	/// </summary>
	[ToolboxData("<{0}:BtDataGrid runat=server></{0}:BtDataGrid>")]
	[DefaultProperty("Text")] 
	public class BtDataGrid : DataGrid
	{

		private string instruction = "";
		/// <summary>
		/// Defaults to STANDARD; the column classes match their own selector lists against this
		/// value to decide whether they show.
		/// </summary>
		private string ttListSelector = "STANDARD";
		private string header = "";
		private BtPageGotoButton pageJump;
	
		/// <summary>
		/// The setter upper-cases the value, so the column classes can compare against an
		/// upper-case selector.
		/// </summary>
		public string TtListSelector
		{
			get { return ttListSelector;}
			set { ttListSelector = value.ToUpper();}
		}

		public string Instruction
		{
			get { return instruction; }
			set { instruction = value.ToUpper(); }
		}

		public string Header
		{
			get { return header; }
			set { header = value; }
		}

		/// <summary>
		/// Holds the Kwd request parameter, or an empty string when it is absent. It is set in
		/// OnLoad, so subclasses read it only after that; BtJobNoteGrid passes it on for
		/// highlighting.
		/// </summary>
		protected string Keyword = "";

		private string key;
		[
		Category("Appearance"),
		DefaultValue(""),
		Bindable(true)
		]
		public string Key
		{
			get
			{
				return this.key;
			}
			set
			{
				// Only the first assignment sticks: once key is non-null the setter keeps the
				// stored value, so a later set with a different key is ignored.
				this.key = this.key == null ? value.ToUpper() : this.key;
			}
		}

		public PageMode UseMode
		{
			get {return this.PageContext.Mode;}
		}

		/// <summary>
		/// Casts the page reached through Page.Page; an InvalidCastException follows if the hosting
		/// page is not a PageCommon.
		/// </summary>
		public PageCommon PageContext
		{
			get {return (PageCommon)this.Page.Page; }
		}
	
		protected override void Render(HtmlTextWriter output)
		{
			base.Render(output);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
		}
	
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			// Read on every load, including postbacks, so the keyword always reflects the current
			// request.
			this.Keyword = HttpContext.Current.Request["Kwd"] != null ? HttpContext.Current.Request["Kwd"] : "";

			PageCommon page = this.Page as PageCommon;
			
			//Determine if the widgets should be visible or not
			foreach(DataGridColumn widget in Columns)
			{
				CalsaVia.Interfaces.ICalsaViaControl iwWidget = widget as CalsaVia.Interfaces.ICalsaViaControl;
				if( iwWidget != null )
				{
					string permission = GuiLoader.WidgetPermissions(page,iwWidget);
					// A permission string lacking the letter R hides the column: "RW" shows it and
					// "W" hides it.
					widget.Visible = permission.IndexOf('R') >= 0;
					
					// A DataField already set in markup is kept; only a null or empty one is
					// filled from GuiLoader.
					if( iwWidget.DataField == null || iwWidget.DataField == "" )
					{
						iwWidget.DataField = GuiLoader.GetDataField(page,iwWidget);
					}
				}
			}
		}
		
		protected override void OnItemCreated(DataGridItemEventArgs e)
		{
			// Lets filter the command
			if( e == null || e.Item == null )
				return;

			// Only the pager row is rebuilt; other item types and a completed pager row go on to
			// base.OnItemCreated after the switch.
			switch( e.Item.ItemType )
			{
				case ListItemType.Pager:
				
					  DataGridItem pager = e.Item;

					  if(pager == null)
					  					return;

					  // Register the script used by the page jump
					  if (!Page.IsClientScriptBlockRegistered("PagerGotoButton"))
					  {
					  	// The grid and BtPageGotoButton register under the same key, so the block
					  	// is emitted once per page, whichever registers first.
					  	ClientSideJavaScript myJs = new ClientSideJavaScript("PagerGotoButton");
						Page.RegisterClientScriptBlock("PagerGotoButton",myJs.ToString());
					  }
					  
					  // get the standard pager
					  TableCell standardPagerControl = (TableCell)pager.Controls[0];
					  
					  // add a new table to the pager
					  
					  Table zTable = new Table();
						zTable.CellSpacing = 0;
						zTable.CellPadding = 0;
						zTable.BorderWidth = 0;
					  
					  // Add a new row that only contains one cell
					  
					  TableRow zRow = new TableRow();
					  // Reusing the pager's CSS class keeps the new row styled like the standard
					  // pager.
					  zRow.CssClass = PagerStyle.CssClass;
					  
					  TableCell zCell0 = new TableCell();
					  zCell0.HorizontalAlign = HorizontalAlign.Left;
					  HtmlGenericControl zText0 = new HtmlGenericControl("SPAN");
						
					  zText0.InnerHtml =  "Page&nbsp;&nbsp;";

					  zCell0.Controls.Add(zText0);
					  
					  // Move the standard pager in the cell
					  
					  TableCell zCell1 = new TableCell();
					  zCell1.HorizontalAlign = HorizontalAlign.Left;
					  int cntC;
					  // Walking from the last control back and inserting each at position 0 keeps
					  // the original order: links A, B, C make the cell [C], then [B, C], then [A,
					  // B, C]. Removing from the end keeps the indices of the remaining controls
					  // valid.
					  for (cntC=standardPagerControl.Controls.Count; cntC>0; cntC--)
					  {
							Control ctrl = standardPagerControl.Controls[cntC-1];
					  		standardPagerControl.Controls.RemoveAt(cntC-1);
							zCell1.Controls.AddAt(0,ctrl);
							
							//Finds LinkButton elements in list and changes the onclick handler with a __doPostBackPager
							LinkButton btn = ctrl as LinkButton;
							if (btn != null)
							{
								// Before the link is followed, the click rewrites the __doPostBack
								// call in its href to doPostBackPager, so the postback goes
								// through that client function instead.
								btn.Attributes["onclick"] = "this.href=this.href.replace('__doPostBack', 'doPostBackPager');return true;";
							}
					  }

					  // Add the total page count to the pager
					  
					  TableCell zCell2 = new TableCell();
					  zCell2.HorizontalAlign = HorizontalAlign.Left;
					  HtmlGenericControl zText2 = new HtmlGenericControl("SPAN");
						
						// PageCount is the grid's total number of pages, so 12 pages gives "(of
						// 12)".
						zText2.InnerHtml = "&nbsp;(of&nbsp;" + this.PageCount + ")";

					  zCell2.Controls.Add(zText2);
					  
					  // Add a spaceholder between direct page jump
					  
					  TableCell zCell3 = new TableCell();
					  zCell3.HorizontalAlign = HorizontalAlign.Left;
					  
					  HtmlGenericControl zText3 = new HtmlGenericControl("span");
					  
					  zText3.InnerHtml = "&nbsp;";
					  
					  zCell3.Controls.Add(zText3);
					  
					  // add the direct page jump text
					  
					  TableCell zCell4 = new TableCell();
					  zCell4.HorizontalAlign = HorizontalAlign.Right;
					  
					  HtmlGenericControl zText4 = new HtmlGenericControl("span");
					  
					  zText4.InnerHtml =  LanguageLoader.Translate("OrGotoPage");
					  
					  zCell4.Controls.Add(zText4);
					  
					  // add the direct page jump button
					  
					  TableCell zCell5 = new TableCell();
					  zCell5.HorizontalAlign = HorizontalAlign.Left;
					  
					  // A new button is created each time the pager row is created and is kept in
					  // pageJump. PageCount is copied in because the button does not keep it in
					  // view state.
					  pageJump = new BtPageGotoButton();
					  pageJump.Text = "...";
					  pageJump.PageCount = this.PageCount;
					  // The button raises Click with a zero-based page index as CommandArgument,
					  // which OnPageGotoIndexChanged turns into a page change.
					  pageJump.Click += new CommandEventHandler(this.OnPageGotoIndexChanged);
					  zCell5.Controls.Add(pageJump);

					  // add the cells to the row

					  zRow.Controls.Add(zCell0);
					  zRow.Controls.Add(zCell1);								
					  zRow.Controls.Add(zCell2);
					  zRow.Controls.Add(zCell3);
					  zRow.Controls.Add(zCell4);
					  zRow.Controls.Add(zCell5);
					  
					  // Add the new created row to the table
					  zTable.Controls.Add(zRow);				 
					  
					  // Add the completed pagecustomizer table to the dataGridItem
					  standardPagerControl.Controls.Add(zTable);					  
					  break;
				}
				
				base.OnItemCreated(e);
		}
		
		protected override void OnPageIndexChanged(DataGridPageChangedEventArgs e)
		{
			base.OnPageIndexChanged(e);
			// The base call first raises PageIndexChanged for page handlers; the index is then
			// applied here, so the grid moves even when no handler sets it.
			this.CurrentPageIndex = e.NewPageIndex;
		}
		
		public void OnPageGotoIndexChanged(object sender, CommandEventArgs e)
		{
			int newIndex = this.CurrentPageIndex;
			
			try
			{
				// CommandArgument comes from BtPageGotoButton already reduced to zero-based, so a
				// typed 3 arrives as "2".
				newIndex = Convert.ToInt32(e.CommandArgument);
			}
			catch
			{
				// A non-numeric argument leaves the current page unchanged and raises no page
				// change.
				return;
			}
			
			// Lets jump to the desired page
			this.OnPageIndexChanged(new DataGridPageChangedEventArgs(this, newIndex));
		}

		protected override void OnItemCommand(DataGridCommandEventArgs e)
		{
			base.OnItemCommand (e);
		}
		protected override void OnItemDataBound(DataGridItemEventArgs e)
		{
			base.OnItemDataBound (e);

			// For each bound row, every ICalsaViaControl column gets OnDataBinding with that row's
			// event args, so subscribers to a column's DataBinding event see every item.
			foreach(DataGridColumn widget in Columns)
			{
				CalsaVia.Interfaces.ICalsaViaControl iwWidget = widget as CalsaVia.Interfaces.ICalsaViaControl;
				if( iwWidget != null )
				{
					iwWidget.OnDataBinding(e);
				}
			}
		}

	}
}
