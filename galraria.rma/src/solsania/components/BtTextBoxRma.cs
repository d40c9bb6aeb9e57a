/*
 * Renders a BtTextBox that is always read-only: ReadOnly is forced on each render, so a page
 * setting cannot make it editable.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components {
	/// <summary>
	/// Summary description for BtTextBoxRma.
	/// </summary>
	[
	DefaultProperty( "Text" ),
	ToolboxData( "<{0}:BtTextBoxRma runat=server></{0}:BtTextBoxRma>" )
	]
	public class BtTextBoxRma : BtTextBox
    {
		protected override void Render(HtmlTextWriter output) 
        {
			this.ReadOnly = true;

			base.Render( output );	
        }
    }
}
