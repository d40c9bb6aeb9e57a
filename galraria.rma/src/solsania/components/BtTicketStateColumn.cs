/*
 * Shows each data row's ticket status code as an icon in a grid column. InitializeCell adds an
 * empty Image to item and alternating-item cells and hooks the cell's DataBinding. When the row
 * binds, ItemDataBinding reads the DataField value from the row's DataRowView. It then sets the
 * tooltip from the matching label in TicketStatus.xml and points the image at a .gif named after
 * the code in the skin's icon_status folder.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.ComponentModel;
using solsania;
using CalsaVia.Interfaces;
using galraria.rma;

namespace solsania.components 
{
	/// <summary>
	///		Summne description for BtTicketStateColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketStateColumn runat=server></{0}:BtTicketStateColumn>")]
	public class BtTicketStateColumn : BtDataGridColumn, ICalsaViaControl 
    {
        #region Attributes
        /// <summary>
        /// ID returns an empty string when unset.
        /// </summary>
        private string id;
        public string ID 
        {
            get 
            {
                return id != null ? id : "";
            }
            set { id = value; }
        }

        /// <summary>
        /// Name of the row field holding the status code.
        /// </summary>
        private string persistAsDataField;
        public string DataField 
        {
            get { return persistAsDataField; }
            set { persistAsDataField = value; }
        }
        #endregion
        #region Event
        public event EventHandler DataBinding;
        public virtual void OnDataBinding(EventArgs e) 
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
                // Base initialization runs first; header and footer cells then get neither an
                // image nor a binding hook.
                base.InitializeCell(cell, columnIndex, liType);
                Control c = null;
                Image image;
                switch (liType) 
                {
                    case ListItemType.Item:
                    case ListItemType.AlternatingItem:
                        c = cell;
                        // Added at creation so binding can take it as Controls[0].
                        image = new Image();
                        cell.Controls.Add(image);
                        break;
                }
                if (c != null) 
                {
                    // The handler runs when the row binds, by which time the grid has set the
                    // row's DataItem.
                    c.DataBinding += new EventHandler(this.ItemDataBinding);
                }
            }
            catch (System.Exception ex) 
            {
                throw ex;
            }
        }

        private void ItemDataBinding(Object sender, EventArgs e) 
        {
            TableCell cell = (TableCell)sender;
            // Cells without the image, such as non-data rows, are skipped.
            if (cell.Controls.Count == 0)
                return;
            // Work
            Image image = (Image)cell.Controls[0];
            DataGridItem container = (DataGridItem) cell.NamingContainer;
            // The cast requires rows that bind as DataRowView, as a DataView or DataTable source
            // yields; a data reader source would throw here.
            DataRowView drView = (DataRowView)container.DataItem;
            // A value that is not a string, such as a number, gives null here.
            string val = drView[DataField] as string;
            image.ToolTip = "Status " 
                + BtDropDownGeneric.LabelFromXmlFile("TicketStatus.xml", val); 
            string imgUrl = (string)PageContext.SkinPathCommon + "icon_status/";
            // A missing status leaves the URL pointing at the icon_status folder itself.
            if (val != null) 
            {
                // For a code of 3 this gives icon_status/3.gif under the skin path.
                imgUrl = imgUrl + val + ".gif";
            }
            image.ImageUrl = imgUrl;
            image.Visible = true;
        }

	}
}
