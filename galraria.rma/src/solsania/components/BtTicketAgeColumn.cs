/*
 * A bound column that shows a numeric ticket age as compact elapsed-time text. After the base
 * column writes the value into each data cell, a PreRender handler rewrites the cell text and
 * blanks zero or non-numeric values.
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
	///		Summne description for BtTicketAgeColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketAgeColumn runat=server></{0}:BtTicketAgeColumn>")]
	public class BtTicketAgeColumn : BtBoundColumn 
    {
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType) 
        {
            // Any failure while setting up the cell is swallowed, and the cell is left as the base
            // built it.
            try 
            {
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
                    // The handler is hooked to PreRender rather than DataBinding, so it reads the
                    // text that the base column wrote during binding.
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
            // Example: "0" and "abc" both become empty, while "125" goes on to the elapsed-time
            // formatting.
            if (value == "0" || !Utils.IsNumeric(value)) 
            {
                cell.Text = "";
                return;
            } 
            if (Utils.IsNumeric(value)) 
            {
                int iValue = Utils.ToInt(value);
                // The value is passed as the third argument of ShowCompactElapsedTime with the
                // first two set to zero.
                cell.Text = Utils.ShowCompactElapsedTime(0, 0, iValue);
            }
        }
	}
}
