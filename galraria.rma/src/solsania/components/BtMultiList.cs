/*
 * A multi-select list box drawn inside the shared row layout. It hides itself when the page mode
 * says so; otherwise it wraps the standard ListBox markup between the row top and bottom built by
 * BtRowFormatBaseClass, together with the legend, the translated help text and a validator for
 * MessageCode.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace solsania.components 
{
	/// <summary>
	/// A simple multi-select list box.
	/// </summary>
	[DefaultProperty("Text"), ToolboxData("<{0}:BtMultiList runat=server></{0}:BtMultiList>")]
	public class BtMultiList : System.Web.UI.WebControls.ListBox
	{
		private string					panelItemType = "";
		private string					legend;
		private string					_messageCode  = "";
		public  string					HelpText      = "";

		public BtMultiList()
		{}
		
		
		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string MessageCode
		{
			get { return  _messageCode; }
			// Stored lower-case; a null value throws.
			set { _messageCode = value.ToLower(); }
		}


		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string PanelItemType
		{
			get { return panelItemType; }
			set { panelItemType = value; }
		}


		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string Legend
		{
			get { return legend; }
			// Translated on assignment, so the getter returns the translated text.
			set { legend = LanguageLoader.Translate(value); }
		}


		public PageMode UseMode
		{
			get { return PageContext.Mode; }
		}


		/// <summary>
		/// The page in which this control resides
		/// </summary>
		public PageCommon PageContext
		{
			get { return (PageCommon)(this.Page.Page);}
		}


		protected override void Render(System.Web.UI.HtmlTextWriter output)
		{
		    // First, figure out how to render and if this control is visible
            if (!UseMode.IsVisible(this))
            {
                return;
            }

			// Selection mode and CSS class are forced on every render, so values set in markup or
			// code are overwritten here.
			SelectionMode = ListSelectionMode.Multiple;
			CssClass = UseMode.BoxCssClass(this,false);

			BtValidator validator = new BtValidator(MessageCode);
			BtRowFormatBaseClass   row = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output,PanelItemType,validator,Legend,"",LanguageLoader.Translate(HelpText),this);
			row.RenderRowTop(output);

			base.Render(output);

			row.RenderRowBottom(output);
		}
	}
}
