/*
 * A hyperlink column that turns each data row's link into an Edit link opening the ticket in
 * update mode. Its DataBinding handler, attached to item and alternating cells, relabels the
 * cell's first control. It also sets the column-wide navigate format, which the base column
 * applies with the row's bound id.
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
	///		Summne description for BtTicketEditColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketEditColumn runat=server></{0}:BtTicketEditColumn>")]
	public class BtTicketEditColumn : BtHyperLinkColumn,ICalsaViaControl 
    {
        #region Event
        public event EventHandler DataBinding;
        /// <summary>
        /// Only this class's own DataBinding event is raised; no base implementation is called.
        /// </summary>
        public override void OnDataBinding(EventArgs e) 
        {
            if ( DataBinding != null ) 
            {
                DataBinding(this, e);
            }
        }
        #endregion

        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType liType) 
        {
            try 
            {
                Control c = null;
                // Only item and alternating cells are wired; other row types keep the base cell as
                // it is.
                switch (liType) 
                {
                    case ListItemType.Item:
                    case ListItemType.AlternatingItem:
                        c = cell;
                        break;
                }
                if (c != null) 
                {
                    c.DataBinding += new EventHandler(this.ItemDataBinding);
                }
                // Subscribed before the base column's own cell binding (Mono's HyperLinkColumn
                // binds the link there), so the row's format string is set before the link is bound.
                base.InitializeCell(cell, columnIndex, liType);
            }
            catch (System.Exception ex) 
            {
                throw ex;
            }
        }

        private void ItemDataBinding(Object sender, EventArgs e) 
        {
            TableCell cell = (TableCell)sender;
            // Cells with no controls are skipped. Otherwise the first control must be the
            // HyperLink, or the cast throws.
            if (cell.Controls.Count == 0)
                return;
            // Work
            DataGridItem container = (DataGridItem) cell.NamingContainer;
            object drView = container.DataItem;
            HyperLink hyperLink  = (HyperLink)cell.Controls[0];
            hyperLink.Text = "Edit";
            // DetailPageUrl is inherited here, unlike in the read column, which declares its own.
            // Example: a URL of X gives X?callId={0}&Mode=Update, with {0} filled from the row's
            // id field.
            this.DataNavigateUrlFormatString = DetailPageUrl + "?callId={0}&Mode=Update";
        }

	}
}
