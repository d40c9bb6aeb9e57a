/*
 * A data grid column that shows a ticket's classification as an icon. Each item and alternating
 * cell gets an Image when it is set up. At binding, the DataField value selects the tooltip label
 * from TicketClassification.xml. The same value picks the file icon_type/<value>.gif under the
 * page's common skin path.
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
	///		Summne description for BtTicketTypeColumn.
	/// </summary>
	[DefaultProperty("Text")]
	[ToolboxData("<{0}:BtTicketTypeColumn runat=server></{0}:BtTicketTypeColumn>")]
	public class BtTicketTypeColumn : BtDataGridColumn, ICalsaViaControl 
    {
        #region Attributes
        private string id;
        public string ID 
        {
            get 
            {
                // An unset ID reads as an empty string, which is the value shown in the DataField
                // error message.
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
                // The Image is added after base setup, and ItemDataBinding takes the first child
                // control as that Image.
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
            // Work
            Image image = (Image)cell.Controls[0];
            DataGridItem container = (DataGridItem) cell.NamingContainer;
            DataRowView drView = (DataRowView)container.DataItem;
            // An empty DataField stops this row with an exception that names the column's ID.
            if (DataField == "" )
                throw new Exception("Unable to locate null DATAFIELD in column " + ID);
            // The as string cast yields null for non-string column values.
            string val = drView[DataField] as string;
            image.ToolTip = "Type " 
                + BtDropDownGeneric.LabelFromXmlFile("TicketClassification.xml", val);
            string imgUrl = (string)PageContext.SkinPathCommon;
            // When the skin path is null, the URL stays null instead of becoming a bare icon path.
            if (imgUrl != null) 
            {
                // Example: skin path s/ and value P1 give s/icon_type/P1.gif.
                imgUrl = imgUrl + "icon_type/" + val + ".gif";
            }
            image.ImageUrl = imgUrl;
            image.Visible = true;
        }

	}
}
