/*
 * Writes only the closing line of a framed area. It builds a row formatter for the page's row type
 * and writes that layout's section footer, which is either the image strip or a 5-pixel row.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Drawing.Design;
using System.Security.Cryptography;
using System.Data.SqlTypes;
using System.ComponentModel;


namespace solsania.components {
	/// <summary>
	/// Last line of frame area
	/// </summary>
   [ToolboxData("<{0}:BtTableRowFooter runat=server></{0}:BtTableRowFooter>"),
       DefaultProperty("Text")]
   public class BtTableRowFooter : solsania.components.BtTextBox
   {
      protected override void Render(HtmlTextWriter output) {
         BtRowFormatBaseClass _rowFormatter = BtRowFormatBaseClass.NewBtRowFormatBaseClass(output, Legend, this);
         _rowFormatter.BtSectionFooter(output);
      }
   }
}
