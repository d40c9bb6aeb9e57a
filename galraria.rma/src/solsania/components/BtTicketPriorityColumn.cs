/*
 * A data grid column that shows a ticket's priority as an icon. For each item and alternating row
 * it adds an Image to the cell. When the cell binds, it reads the DataField value from the row's
 * DataRowView and looks up its label in TicketPriority.xml for the tooltip. It then points the
 * image at icon_priority/<value>.gif under the page's common skin path. Page context and mode come
 * from the owning grid's page, cast to PageCommon.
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
	///		Summne description for BtTicketPriorityColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketPriorityColumn runat=server></{0}:BtTicketPriorityColumn>")]
	public class BtTicketPriorityColumn : BtDataGridColumn, ICalsaViaControl {
        #region Attributes
        private string id;
        public string ID 
        {
            get 
            {
                // The getter never returns null; an unset ID reads as an empty string.
                return id != null ? id : "";
            }
            set { id = value; }
        }

        private string persistAsDataField;
        public string DataField 
        {
            get { return persistAsDataField; }
            set { persistAsDataField = value; }
        }

        public PageMode UseMode {
            get 
            {
                return PageContext.Mode;
            }
        }

        public PageCommon PageContext {
            // The cast throws when the grid's page is not a PageCommon.
            get { return (PageCommon)this.Owner.Page; }
        }
        #endregion
        #region Event
        public event EventHandler DataBinding;
        /// <summary>
        /// Only this class's own DataBinding event is raised.
        /// </summary>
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
                // ItemDataBinding later takes the cell's first child control as the Image created
                // in this method.
                base.InitializeCell(cell, columnIndex, liType);
                Control c = null;
                Image image;
                switch (liType) 
                {
                    case ListItemType.Item:
                    case ListItemType.AlternatingItem:
                        c = cell;
                        image = new Image();
                        cell.Controls.Add(image);
                        break;
                }
                if (c != null) 
                {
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
            if (cell.Controls.Count == 0)
                return;
            // Work
            Image image = (Image)cell.Controls[0];
            DataGridItem container = (DataGridItem) cell.NamingContainer;
            DataRowView drView = (DataRowView)container.DataItem;
            // The as string cast yields null for a non-string column value, and the concatenation
            // below then gives an empty name. Example: a value of 2 gives the image URL
            // <skin>icon_priority/2.gif.
            string val = drView[DataField] as string;	// PRIORITY
            image.ToolTip = "Priority " 
                + BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml", val);
            string imgUrl = (string)PageContext.SkinPathCommon + "icon_priority/" + val + ".gif";
            image.ImageUrl = imgUrl;
            image.Visible = true;
        }

	}
}
