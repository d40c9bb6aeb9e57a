/*
 * A ticket data grid that picks a CSS class for each data row and hands the row's data to an
 * embedded ticket text box. The CSS class follows the ticket's status and jeopardy figures. The
 * status code is mapped to a category through TicketStatus.xml. Open tickets are then graded by
 * jeopardy against two thresholds, and the direction of comparison depends on NOTIFY_UNIT. Rows
 * must be bound as DataRowView items, and the chosen class and notify unit are kept in fields that
 * carry over from row to row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.ComponentModel;
using System.Data.Common;
using solsania;
using CalsaVia.Interfaces;
using galraria.rma;

namespace solsania.components 
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:BtTicketGrid runat=server></{0}:BtTicketGrid>")]
    public class BtTicketGrid : BtDataGrid 
    {

        public BtTicketGrid() 
        {
            AutoGenerateColumns = false;
            HeaderStyle.CssClass = "listTableHeader";
            ItemStyle.CssClass = "listTableRow";
        }
        protected override void OnLoad(EventArgs e) 
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// Each bound row overwrites this field with its NOTIFY_UNIT, so after binding it holds the
        /// last row's value.
        /// </summary>
        public string _notifyunit = "";
        /// <summary>
        /// The value carries over between rows. A status category that matches no case below keeps
        /// the previous row's class, and the first row then gets TtRow.
        /// </summary>
        private string _class = "TtRow";
        protected string UseCss 
        {
            get { return _class; }
            set { _class = value; }
        }


        protected override void OnItemDataBound(DataGridItemEventArgs e) 
        {
            base.OnItemDataBound(e);
            switch (e.Item.ItemType) 
            {
                case ListItemType.Header:
                case ListItemType.Separator:
                case ListItemType.Footer:
                    break;

                default:
                    // Any exception while reading columns or classifying is swallowed, and the
                    // rest of this row's styling is skipped.
                    try 
                    {
                        // Work
                        DataRowView dataItem = (DataRowView)e.Item.DataItem;
                        string notifyunit = dataItem.Row["NOTIFY_UNIT"].ToString();
                        int jeopardy = Utils.ToInt(dataItem.Row["JEOPARDY"].ToString());
                        int naX = Utils.ToInt(dataItem.Row["NOTIFY_A"].ToString());
                        int nbX = Utils.ToInt(dataItem.Row["NOTIFY_B"].ToString());
                        string c_status = dataItem.Row["CALL_STATUS"].ToString().ToUpper();
                        _notifyunit = notifyunit;

                            // STATUS
                            string status = BtDropDownGeneric.CategoryFromXmlFile("TicketStatus.xml",c_status); //  <OPEN: RMAOPEN: CLOSED: RMACLOSED: FROPEN: 
                            switch (status) 
                            {
                                case "OPEN":
                                    switch (notifyunit) 
                                    {
                                        case "PERCENT":
                                            // In percent mode, a higher jeopardy is worse. Example
                                            // with NOTIFY_A 80 and NOTIFY_B 90: 50 gives J80, 85
                                            // gives J90 and 95 gives J100. A jeopardy of 0 gives
                                            // J80.
                                            if (jeopardy == 0) 
                                            {
                                                UseCss = "TtRowJ80";
                                            } 
                                            else 
                                            {
                                                if (jeopardy < naX) 
                                                {
                                                    UseCss = "TtRowJ80";
                                                } 
                                                else if (jeopardy < nbX) 
                                                {
                                                    UseCss = "TtRowJ90";
                                                } 
                                                else 
                                                {
                                                    UseCss = "TtRowJ100";
                                                }
                                            }
                                            break;

                                        case "DAYS":
                                            // In days mode, jeopardy counts down, so a smaller
                                            // value is worse. Example with NOTIFY_A 5 and NOTIFY_B
                                            // 2: 0 or less gives J100, 2 gives J100, 4 gives J90
                                            // and 7 gives J80.
                                            if (jeopardy <= 0)
                                            {
                                                UseCss = "TtRowJ100";
                                            }
                                            else 
                                            {
                                                if (jeopardy <= nbX) 
                                                {
                                                    UseCss = "TtRowJ100";
                                                } 
                                                else if (jeopardy <= naX) 
                                                {
                                                    UseCss = "TtRowJ90";
                                                } 
                                                else 
                                                {
                                                    UseCss = "TtRowJ80";
                                                }
                                            }
                                            break;

                                        default:
                                            // An open ticket with any other notify unit, including
                                            // an empty one, gets the J80 class.
                                            UseCss = "TtRowJ80";
                                            break;

                                    } // end switch( notifyunit )
                                    break;

                                case "RMAOPEN":
                                    UseCss = "RmaRowOpen";
                                    break;

                                case "CLOSED":
                                    UseCss = "TtRowClosed";
                                    break;

                                case "RMACLOSED":
                                    UseCss = "RmaRowClosed";
                                    break;

                                case "FROPEN":
                                    UseCss = "FrRowOpen";
                                    break;

                                case "FRCLOSED":
                                    UseCss = "FrRowClosed";
                                    break;
                            } // end switch( status )
                            // The class is applied even when no status case matched, using the
                            // value kept from an earlier row.
                            e.Item.CssClass = UseCss;

                            // A control with ID ticket in the row, if there is one, receives the
                            // whole row view.
                            BtTextBoxShowTicket ticket = (BtTextBoxShowTicket)e.Item.FindControl("ticket");
                            if (ticket != null) 
                            {
                                ticket.TheTableRow = dataItem;
                            }
                    }
                    catch 
                    {
                    }
                    break;
            }
        }
    }
}
