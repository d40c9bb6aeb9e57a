/*
 * A purchase-order data grid that fetches and binds its rows during Render. Instruction chooses
 * the query: ALLORDERS loads all orders, OPENORDERS loads open orders, and any other value binds
 * nothing new. A bound data row whose STATUS is "2" is tinted green-yellow. Columns come from
 * markup, because auto-generation is turned off. The page index is reset to zero on each load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.ComponentModel;
using solsania;
using System.Data.Common;
using CalsaVia.Interfaces;
using galraria.rma;

namespace solsania.components {
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:BtPurchaseOrderGrid runat=server></{0}:BtPurchaseOrderGrid>")]
    public class BtPurchaseOrderGrid : BtDataGrid {

        public BtPurchaseOrderGrid() 
        {
            this.AutoGenerateColumns = false;
            this.HeaderStyle.CssClass = "listTableHeader";
            this.ItemStyle.CssClass = "listTableRow";
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // The index is reset on each load. A page-change event raised later in a postback sets
            // it again, so only that event moves the grid off page 0.
            this.CurrentPageIndex = 0;
        }

        protected override void OnItemDataBound(DataGridItemEventArgs e) {
            base.OnItemDataBound(e);
            switch (e.Item.ItemType) {
                case ListItemType.Header:
                case ListItemType.Separator:
                case ListItemType.Footer:
                    break;

                default:
                    // Work
                    if (e.Item.DataItem != null) {
                        // The cast assumes the source yields DbDataRecord items, as an enumerated
                        // data reader does; any other item type throws here.
                        DbDataRecord dataItem = (DbDataRecord)e.Item.DataItem;
                        string status = dataItem["STATUS"].ToString().ToUpper();
                        // [OrderStatus.xml] SENT 2 
                        if ( status == "2") {
                            e.Item.BackColor = System.Drawing.Color.GreenYellow;
                        }
                    }
                    break;
            }
        }

        protected override void OnItemCreated(DataGridItemEventArgs e) {
            base.OnItemCreated(e);
        }
        protected override void OnPageIndexChanged(DataGridPageChangedEventArgs e) {
            this.CurrentPageIndex = e.NewPageIndex;
            base.OnPageIndexChanged(e);
        }

        protected override void Render(HtmlTextWriter output) {
            // A disabled grid renders nothing and never queries the database.
            if (!this.Enabled)
                return;
            // Binding happens inside Render, after the usual page events. When an instruction
            // matches, data bound earlier is replaced.
            if (this.Instruction == "ALLORDERS") {
            PopulateWithAllOrders();
        } else if (this.Instruction == "OPENORDERS") {
            PopulateWithOpenOrders();
        }
        base.Render(output);
    }
    protected void PopulateWithAllOrders() {
        PageCommon ctxt = this.PageContext;
        // The query is always run with site 0.
        int site = 0;
        // Any exception from opening, querying or binding is caught and discarded, so Render still
        // goes on to base.Render with whatever was bound.
        try {
            LoggedInDetails user = ctxt.CurrentLogin;
            OrdersDatabase db = new OrdersDatabase();
            db.OpenDatabase();
            IDbTransaction instance = db.BeginTransaction();
            IDataReader reader = (IDataReader)db.GetAllPurchaseOrderList(user, site);
            // A live reader is bound directly, so DataBind must finish before the reader is
            // closed.
            this.DataSource = reader;
            DataBind();
            reader.Close();
            instance.Commit();
            db.CloseDatabase();
        } catch (System.Exception js) { }
    }
    protected void PopulateWithOpenOrders() {
        PageCommon ctxt = this.PageContext;
        // The steps are the same as in PopulateWithAllOrders, but with the open-order query.
        int site = 0;

        try {
            LoggedInDetails user = ctxt.CurrentLogin;
            OrdersDatabase db = new OrdersDatabase();
            db.OpenDatabase();
            IDbTransaction instance = db.BeginTransaction();
            IDataReader reader = (IDataReader)db.GetOpenPurchaseOrderList(user, site);
            this.DataSource = reader;
            DataBind();
            reader.Close();
            instance.Commit();
            db.CloseDatabase();
        } catch (System.Exception js) { }
    }
}    
}
