/*
 * A bound column that tidies jeopardy values at PreRender. A cell reading exactly "0" is blanked,
 * and so is any numeric value whose magnitude exceeds 999; other values stay as bound.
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
	///		Summne description for BtTicketJeopardyColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketJeopardyColumn runat=server></{0}:BtTicketJeopardyColumn>")]
	public class BtTicketJeopardyColumn : BtBoundColumn 
    {
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType) 
        {
            try 
            {
                // The base binding writes the field text first, and the PreRender handler attached
                // below then works on that text.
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
            string value = cell.Text;
            // This is an exact text match. Example: "00" is not blanked here, and it also survives
            // the range check below because its value is 0.
            if (value == "0") 
            {
                cell.Text = "";
                return;
            } 
            if (Utils.IsNumeric(value)) 
            {
                // Example: "1500" and "-1200" are blanked, while "999" and "-45" stay.
                int iValue = System.Convert.ToInt32(value);
                if (System.Math.Abs(iValue) > 999) { cell.Text = "";	return;	}
            }
        }
	}
}
