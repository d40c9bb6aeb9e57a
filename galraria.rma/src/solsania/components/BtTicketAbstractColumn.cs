/*
 * A hyperlink column for ticket grids that rebuilds its link format on each data row. The link
 * points to the ticket detail page in read mode and carries the current keyword search. The
 * per-cell DataBinding handler reads the page's txtKeyword box and writes the format string onto
 * the column itself, so a single value is shared by all rows and rewritten row by row.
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
	///		Summne description for BtTicketAbstractColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketAbstractColumn runat=server></{0}:BtTicketAbstractColumn>")]
	public class BtTicketAbstractColumn : BtHyperLinkColumn,ICalsaViaControl {
        /// <summary>
        /// This relative path is the default; setting DetailPageUrl points the links at another
        /// page.
        /// </summary>
        private string _detailPageUrl = "../tickets/viewTicketPane.aspx";
        public string DetailPageUrl 
        {
            get { return _detailPageUrl; }
            set { _detailPageUrl = value; }
        }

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
                // Only item and alternating cells get the handler. Header, footer and other item
                // types keep the base cell unchanged.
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
            // A cell with no child controls is skipped, which leaves the format string as the
            // previous row set it.
            if (cell.Controls.Count == 0)
                return;
            // Work
            DataGridItem container = (DataGridItem) cell.NamingContainer;
            object drView = container.DataItem;
            // The text box is looked up at page level. When it is absent, the keyword is empty and
            // the URL ends with "Kwd=".
            BtTextBox txtKwd = (BtTextBox)this.Owner.Page.FindControl("txtKeyword");
            string keyword = txtKwd != null ? txtKwd.Text : "";
            // Example: with keyword abc, the format becomes
            // ../tickets/viewTicketPane.aspx?Mode=Read&callId={0}&Kwd=abc, and the base column
            // fills {0} from the row's URL field.
            this.DataNavigateUrlFormatString = DetailPageUrl + "?Mode=Read&callId={0}&Kwd=" + keyword;
        }
        
	}
}
