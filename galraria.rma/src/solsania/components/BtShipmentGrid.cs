/*
 * A shipment data grid that only styles its rows. It sets list CSS classes and tight cell spacing,
 * resets to page 0 on load, and tints pink each data row whose STATUS is "2". It binds no data
 * itself, so the page must set and bind the source. A disabled grid renders nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using solsania;
using System.Data.Common;
using CalsaVia.Interfaces;
using galraria.rma;

namespace solsania.components {
    [ToolboxData("<{0}:BtShipmentGrid runat=server></{0}:BtShipmentGrid>")]
    [DefaultProperty("Text")]
    public class BtShipmentGrid : BtDataGrid {

        public BtShipmentGrid() {
            this.AutoGenerateColumns = false;
            this.HeaderStyle.CssClass = "listTableHeader";
            this.ItemStyle.CssClass = "listTableRow";
            this.CellPadding = 1;
            this.CellSpacing = 0;
        }
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // The index is reset on each load. OnPageIndexChanged, raised later in a postback,
            // overrides it with the requested page.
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
                        // The bound source must yield DbDataRecord items, such as an enumerated
                        // data reader, or this cast throws.
                        DbDataRecord dataItem = (DbDataRecord)e.Item.DataItem;
                        string status = dataItem["STATUS"].ToString().ToUpper();
                        // [OrderStatus.xml] SENT 2 
                        if (status == "2") {
                            e.Item.BackColor = System.Drawing.Color.Pink;
                        }
                    }

                    break;
            }
        }

        protected override void OnItemCreated(DataGridItemEventArgs e) {
            base.OnItemCreated(e);
        }
        protected override void OnPageIndexChanged(DataGridPageChangedEventArgs e) {
            // The new index is stored before the base raises the event, so handlers that rebind
            // already see the new page.
            this.CurrentPageIndex = e.NewPageIndex;
            base.OnPageIndexChanged(e);
        }

        protected override void Render(HtmlTextWriter output) {
            if (!this.Enabled)
                return;
            base.Render(output);
        }
    }
}
