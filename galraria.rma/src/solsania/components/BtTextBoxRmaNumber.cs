/*
 * Renders a BtTextBox as a read-only red table row captioned with the translated "RMA NUMBER"
 * legend. These settings override page values on every render, except CssClass, which comes from
 * the page mode only when empty.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

namespace solsania.components {
	/// <summary>
	/// Summary description for BtTextBoxRmaNumber.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxRmaNumber runat=server></{0}:BtTextBoxRmaNumber>" )
	]
	public class BtTextBoxRmaNumber : BtTextBox {
		protected override void Render(HtmlTextWriter output) 
		{
			if ( this.CssClass == "" ) 
				this.CssClass =  UseMode.BoxCssClass( this, ReadOnly );
			PanelItemType = "TableRow";
			Legend = LanguageLoader.Translate("RMA NUMBER");
			ForeColor = System.Drawing.Color.Red;
			this.ReadOnly = true;
			base.Render( output );	

		}

    }
}
