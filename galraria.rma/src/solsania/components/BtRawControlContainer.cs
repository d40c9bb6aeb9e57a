using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Drawing.Design;


namespace solsania.components {
   /// <summary>
   /// A panel with default size but without sub controlcontainers - created for clean rendering of JavaScript & other code used for making other main controls work 
   /// </summary>
   [ToolboxData("<{0}:BtRawControlContainer runat=server></{0}:BtRawControlContainer>"),
       DefaultProperty("Text")]

   public class BtRawControlContainer : BtTableRow
   {
      /// <summary>
      /// This container reuses the BtTableRow child handling but never emits the table or fieldset,
      /// only the children's own markup.
      /// </summary>
      protected override void Render(HtmlTextWriter writer) {
         // RawRender is set at render time, so any value assigned in markup is overridden.
         this.RawRender = true;
         base.Render(writer);
      }
   }
}
