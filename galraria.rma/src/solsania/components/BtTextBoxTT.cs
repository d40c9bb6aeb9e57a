/*
 * Renders a TextBox as a table row with a translated legend cell, followed by a cell holding the
 * box and a "view" button. The page mode is applied first: a hidden mode writes nothing, INSERT
 * after a command empties the text, and the class and read-only state come from the mode.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components {
	/// <summary>
	/// Summary description for TextBoxItem.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxTT runat=server></{0}:BtTextBoxTT>" )
	]
	public class BtTextBoxTT : TextBox
	{
		// provides text in a box with launch button

		public PageMode UseMode { get { return PageContext.Mode; } }


		// -----------
		// properties
		private string legend;
		[Category("Appearance"), DefaultValue(""), Bindable(true)]
		public string Legend 
		{
			get
			{
				return legend;
			}
			set
			{
				legend = value;
			}
		}
		// -----------
		public PageCommon PageContext
		{
			get 
			{
				return (PageCommon) this.Page.Page;
			}
		}

		protected override void Render(HtmlTextWriter output) 
		{
			// always test for Visibility mode
			if ( !UseMode.IsVisible( this ) ) return;

            if (UseMode.CommandIssued && UseMode.Mode == PageMode.PageModes.INSERT )
            {
                this.Text = "";
            }

            // The button is built on each render and written directly. It is not added to the
            // control tree, and no handler is attached here.
            Button btn = new Button();
            btn.Width = Unit.Pixel( 75 );
            btn.CssClass = "Button";
            btn.Text = "view";

            this.CssClass =  UseMode.BoxCssClass( this, ReadOnly );


			output.Write ("<tr title=\"" + this.ToolTip + "\">\n" );

			// 1. Caption
			output.Write ("<td class=\"Legend\">" + LanguageLoader.Translate(this.Legend) + "</td>\n");

			// 2.Box
			output.Write ("<td>");
			// This is set before base.Render so the box itself is written read-only. The mode can
			// add read-only state but cannot remove it.
			this.ReadOnly = UseMode.IsRead( this ) || this.ReadOnly;
			base.Render( output );	
			output.Write ("&nbsp");
            btn.RenderControl(output);
			output.Write ("</td>");

			output.Write("</tr>\n");

			// 3. Spacer
			output.Write ("<td>\n");
			output.Write ("</td>\n");
		}
    }
}
