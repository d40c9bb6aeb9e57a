/*
 * Two frame-navigation buttons, one for adding a ticket and one for adding an RMA. Each Render
 * prepares the database-key query string and sets the button legend. It then wires an onclick that
 * sends the parent detail frame to the new-item URL, marks the element as a styled button, and
 * lets the base class write it.
 */
using System;

namespace solsania.components
{
    [System.Web.UI.ToolboxData("<{0}:BtAddTTButton runat=server></{0}:BtPopupFloatPane>")]
    [System.ComponentModel.DefaultProperty("Text")]
    public class BtAddTTButton : BtHtmlButtonBaseClass
    {
        override protected void Render(System.Web.UI.HtmlTextWriter output)
        {
            // This runs before any attribute is set, so the key query string is ready before
            // base.Render writes the tag.
            this.PageContext.Mode.DbKeys.GenerateQueryString();

            this.Legend = "AddNewTicket";
            this.Attributes["OnClick"] = "MM_goToURL('parent.detailFrame','" + galraria.rma.Utils.NewTicketUrl + "');return document.MM_returnValue";

            this.Attributes["Type"] = "button";
            this.Attributes["Class"] = "button"; 

            base.Render(output);
        }
    }

    [System.ComponentModel.DefaultProperty("Text")]
    [System.Web.UI.ToolboxData("<{0}:BtAddTTButton runat=server></{0}:BtPopupFloatPane>")]
    public class BtAddRMAButton : BtHtmlButtonBaseClass
    {
        override protected void Render(System.Web.UI.HtmlTextWriter output)
        {
            this.PageContext.Mode.DbKeys.GenerateQueryString();

            this.Legend = "AddNewRMA";
            this.Attributes["OnClick"] = "MM_goToURL('parent.detailFrame','" + galraria.rma.Utils.NewRMAUrl + "');return document.MM_returnValue";

            this.Attributes["Type"] = "button";
            this.Attributes["Class"] = "button";

            base.Render(output);
        }
    }
}
