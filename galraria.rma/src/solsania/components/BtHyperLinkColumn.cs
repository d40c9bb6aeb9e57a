/*
 * Hyperlink column that takes part in BtDataGrid's permissions and selector-based visibility,
 * HTML-encodes its bound link text, and can clip that text to a fixed width with the full text in
 * a tooltip. Visibility and the PreRender handler are set up in InitializeCell; the handler then
 * rewrites the first hyperlink in each data cell. DataField is an alias for DataTextField and is
 * carried through view state alongside the base state.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Hyperlink column with optional fixed-width text.
	/// </summary>
	[ToolboxData("<{0}:BtHyperLinkColumn runat=server></{0}:BtHyperLinkColumn>")]
	[DefaultProperty("Text")] 
	public class BtHyperLinkColumn : HyperLinkColumn,

		CalsaVia.Interfaces.ICalsaViaControl
	{
		private string _ttListSelector="";
		public string TtListSelector
		{
			get {return _ttListSelector.ToUpper();}
			set {_ttListSelector=value;}
		}
		
		private string _detailPageUrl = "../tickets/viewTicketPane.aspx";
		public string DetailPageUrl
		{
			get {return _detailPageUrl;}
			set {_detailPageUrl=value;}
		}
		private string wrapWidth = "";
		public string WrapWidth
		{
			get {return wrapWidth;}
			set {wrapWidth=value;}
		}
		
		/// <summary>
		/// Maps to DataTextField, so a value filled in by BtDataGrid becomes the field the link
		/// text binds to.
		/// </summary>
		public string DataField
		{
			get {return DataTextField;}
			set {DataTextField=value;}
		}
	
		private string id;
		public string ID
		{
			get { return id; }
			set { id = value; }
		}
	
		private EventHandler DataBindingEvent;
		public event EventHandler DataBinding
		{
			add { DataBindingEvent+=value; }
			remove { DataBindingEvent-=value; }
		}
		
		public virtual void OnDataBinding(EventArgs e)
		{
			if( DataBindingEvent != null )
				DataBindingEvent(this,e);
		}
		
		protected override void LoadViewState(object previouslySaved)
		{
			// Expects the two-element array built by SaveViewState, with base state at index 0 and
			// DataField at index 1; both methods must keep the same layout.
			object[] viewStates = ( object[] )previouslySaved;
			base.LoadViewState( viewStates[0] );

			DataField = (string)viewStates[1];
		}
	
		protected override object SaveViewState()
		{
			object[] viewStates = new object[2];

			viewStates[0] = base.SaveViewState();
			viewStates[1] = DataField;

			return viewStates;
		}

		
		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			try
			{
				base.InitializeCell (cell, columnIndex, itemType);

				BtDataGrid grid = (BtDataGrid)this.Owner;

				// Both selectors are upper case here, the column's through its getter and the
				// grid's through its setter, so the substring match is case-insensitive.
				this.Visible = TtListSelector == "" || this.TtListSelector.IndexOf(grid.TtListSelector) != -1;

				if( this.Visible )
				{
					Control cellToDataBind=null;
					switch(itemType)
					{
						case ListItemType.Item:
						case ListItemType.AlternatingItem:
							cellToDataBind = cell;
							break;
					}

					// Only item and alternating item cells of a visible column get the PreRender
					// handler; exceptions during setup are swallowed.
					if (cellToDataBind != null)
					{
						// set up the event handler
						cell.PreRender += new EventHandler(ItemDataBinding);
					}
				}
			}
			catch
			{}
		}

		protected void ItemDataBinding(object sender, EventArgs e)
		{
			TableCell tcell = sender as TableCell;

			// Cells without child controls are left untouched.
			if( tcell.Controls.Count == 0)
				return;

			HyperLink boundLink = tcell.Controls[0] as HyperLink;
			string plainText = boundLink != null ? boundLink.Text : null;
			// Encoding happens only for data-bound text; plainText keeps the raw text for the
			// length check and the tooltip.
			if( boundLink != null && DataTextField != null && DataTextField != "" )
				boundLink.Text = HttpUtility.HtmlEncode(plainText);
				
			if( WrapWidth != "" )
			{
				HyperLink link = tcell.Controls[0] as HyperLink;
				// A 120-character title gets the full text as its tooltip, while a 30-character
				// one gets an empty tooltip.
				if( plainText.Length > 50 )	//Let's not waste space to write a tooltip for a few chars
					tcell.ToolTip = plainText;
				else
					tcell.ToolTip = "";
					
				// Wraps the possibly encoded text in a div of WrapWidth width that hides overflow
				// and prevents wrapping, so long text is clipped to one line.
				link.Text = "<div style=\"width:" + WrapWidth + "; overflow:-moz-scrollbars-none ;overflow-x:hidden;white-space:nowrap;cursor:hand;\">" + link.Text + "</div>";
			}
			
		}
		
		public override string HeaderText
		{
			get
			{
				// Translated on each read; the stored value is the key.
				return LanguageLoader.Translate(base.HeaderText);
			}
			set
			{
				base.HeaderText = value;
			}
		}	
	}
}
