/*
 * Enum naming the two kinds of GUI element: panes and drop-down lists.
 */
using System.Drawing.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Mail;
using CalsaVia;
using CalsaVia.Interfaces;

using galraria.rma;

namespace solsania.components.BtView
{
    public enum BtGuiElement { Panes, DropDownLists }
}
