/*
 * Makes a BtTextBox show information only: each render forces ReadOnly and the "BoxReadOutset"
 * class, overriding page settings, then renders as the base does.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components {
	/// <summary>
	/// Summary description for BtLabel.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxInfo runat=server></{0}:BtTextBoxInfo>" )
	]
	public class BtTextBoxInfo : BtTextBox {
		protected override void Render(HtmlTextWriter output) 
		{
			this.ReadOnly = true;
			this.CssClass = "BoxReadOutset";
			base.Render( output );	

		}

    }
}
