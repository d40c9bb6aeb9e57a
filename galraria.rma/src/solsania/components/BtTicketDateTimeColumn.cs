/*
 * A bound column that shows ticket timestamps in compact form. At PreRender, each data cell's text
 * is parsed as a date and replaced by its compact rendering. The cell also gets a tooltip with the
 * long date and short time. Text that fails to parse becomes "?".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using solsania;
using CalsaVia.Interfaces;
using galraria.rma;

namespace solsania.components 
{
	/// <summary>
	///		Summne description for BtTicketDateTimeColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketAgeColumn runat=server></{0}:BtTicketAgeColumn>")]
	public class BtTicketDateTimeColumn : BtBoundColumn 
    {
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType) 
        {
            try 
            {
                // The base binding fills the cell with the field text, which the PreRender handler
                // attached below parses later.
                base.InitializeCell(cell, columnIndex, itemType);
                Control c = null;
                switch (itemType) 
                {
                    case ListItemType.Item:
                    case ListItemType.AlternatingItem:
                        c = cell;
                        break;
                }
                if (c != null) 
                {
                    c.PreRender += new EventHandler(this.ItemDataBinding);
                }
            } 
            catch 
            {}
        }

        private void ItemDataBinding(Object sender, EventArgs e) 
        {
            TableCell cell = (TableCell)sender;
            try 
            {
                // Parsing follows the current culture, so the bound text must be in a format that
                // culture accepts; otherwise the catch shows "?".
                DateTime dtOriginal = DateTime.Parse(cell.Text);
                cell.Text = Utils.ShowCompactDate(dtOriginal);
                // The date and time parts of the tooltip are joined by a literal &nbsp; entity.
                cell.ToolTip = dtOriginal.ToLongDateString() + "&nbsp;" + dtOriginal.ToShortTimeString();
            } 
            catch 
            {
                cell.Text = "?";
            }
        }
	}
}
