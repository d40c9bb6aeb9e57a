/*
 * Renders an active-tickets report grouped by customer site, either as HTML controls written into
 * the page or as a PDF written to a stream. Render and RenderPDF both read the customer list
 * visible to the current login and keep only the rows that match the inherited Organisation and
 * Customer filters. For each kept row they query the ticket summary for the inherited StartDate to
 * EndDate range. In HTML each site gets a heading and a data grid, whose rows
 * gridAccessReport_ItemDataBound recolours and relabels. In PDF each site gets one eight-column
 * iTextSharp table, added to the inherited myPdf document. Sites that return no tickets produce no
 * output in either form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Web;

namespace solsania.components
{
    /// <summary>
    /// Active Tickets
    /// </summary>
    [DefaultProperty("Text"), 
         ToolboxData("<{0}:BtReportActiveTickets runat=server></{0}:BtReportActiveTickets>")]

    public class BtReportActiveTickets : BtReportBaseClass
    {
        /// <summary>
        /// Writes one heading and one grid per matching site straight into output. Any exception
        /// stops the loop and writes "ERROR - " plus its message to the response, after whatever
        /// sites were already rendered.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                UserDatabase userDb = new UserDatabase();
                userDb.OpenDatabase();
                // The transaction is opened on the user database before the customer list is read,
                // and committed only after the reader is closed. The per-site ticket queries use
                // their own TicketDatabase objects instead.
                IDbTransaction tran = userDb.BeginTransaction();
                IDataReader orgList = userDb.GetCustomerList(galraria.rma.Utils.CurrentLogin, 0);

                // The value "0" in either filter means no restriction at that level, and both
                // filters are compared as strings.
                string org = Organisation.ToString();
                string cust = Customer.ToString();

                // Enumerating the reader through IEnumerable yields one DbDataRecord per row,
                // forward only, so the list can be walked just once.
                foreach (DbDataRecord customer in (IEnumerable)orgList)
                {
                    string orgId = customer["CLIENT_ID"].ToString();
                    string customerId = customer["SITE_ID"].ToString();

                    // A row passes when Organisation is "0". It also passes when Utils.Contains
                    // accepts its CLIENT_ID against the organisation filter and either Customer is
                    // "0", or Contains accepts its SITE_ID and SITE_ID is numeric. For example,
                    // with Organisation "0" every row passes whatever Customer holds; with a
                    // nonzero Organisation and Customer "0", every site of each accepted
                    // organisation passes.
                    if (org == "0" || (galraria.rma.Utils.Contains(orgId, org) && ((cust == "0") || (galraria.rma.Utils.Contains(customerId, cust) && galraria.rma.Utils.IsNumeric(customerId)))))
                    {
                        ActiveTicketsReportForOrganisation(output, customer);
                    }
                }

                // The order is: close the reader, then commit, then close the connection, so
                // nothing is still reading from the connection when the transaction and connection
                // end.
                orgList.Close();
                tran.Commit();
                userDb.CloseDatabase();
            }
            catch (Exception ex)
            {
                HttpContext.Current.Response.Write("ERROR - " + ex.Message);
            }
        }

        /// <summary>
        /// Runs as each grid row binds and turns raw codes into display text. It works by cell
        /// position, so it depends on the column order set in ActiveTicketsReportForOrganisation: 2
        /// is Summary, 3 Status, 5 Category and 6 Sev. Adding or reordering columns there must be
        /// matched here.
        /// </summary>
        private void gridAccessReport_ItemDataBound(
           Object sender,
           DataGridItemEventArgs e)
        {
            // Header, footer and separator rows carry no DataItem, so they are left untouched.
            switch (e.Item.ItemType)
            {
                case ListItemType.Header:
                case ListItemType.Footer:
                case ListItemType.Separator:
                    return;
            }
            // Any exception in the lookups below is swallowed. The row keeps whatever text it had
            // reached, and binding of the other rows carries on.
            try
            {
                DataRowView drv;
                drv = (DataRowView)e.Item.DataItem;

                string severity = drv.Row["SEVERITY"].ToString();
                // Severity sets both the row background and the Sev cell text, taken from
                // TicketPriority.xml. Any value other than "10", "20" or "30" keeps the default
                // background and shows "?".
                switch (severity)
                {
                    case "10":
                        e.Item.BackColor = System.Drawing.Color.White;
                        e.Item.Cells[6].Text = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml", "10");    // LOW
                        break;
                    case "20":
                        e.Item.BackColor = System.Drawing.Color.Orange;
                        e.Item.Cells[6].Text = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml", "20");    // MED
                        break;
                    case "30":
                        e.Item.BackColor = System.Drawing.Color.Pink;
                        e.Item.Cells[6].Text = BtDropDownGeneric.LabelFromXmlFile("TicketPriority.xml", "30"); // HIGH
                        break;
                    default:
                        e.Item.Cells[6].Text = "?";
                        break;
                }

                // The raw status and category codes produced by the bound columns are replaced
                // with their labels from TicketStatus.xml and TicketClassification.xml.
                string status = drv.Row["TICKET_STATUS"].ToString();
                e.Item.Cells[3].Text = BtDropDownGeneric.LabelFromXmlFile("TicketStatus.xml", status);

                string cat = drv.Row["CATEGORY"].ToString();
                e.Item.Cells[5].Text = BtDropDownGeneric.LabelFromXmlFile("TicketClassification.xml", cat);

                // Long summaries are cut to their first 60 characters plus " ...", so a
                // 75-character summary becomes 64 characters. Shorter text is kept whole.
                if (e.Item.Cells[2].Text.Length > 60)
                {
                    e.Item.Cells[2].Text = e.Item.Cells[2].Text.Substring(0, 60) + " ...";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renders one site. It opens its own TicketDatabase and fetches the summary for the site's
        /// CLIENT_ID and SITE_ID. It writes a heading, a grid and a trailing break only when at
        /// least one row comes back. Both ids pass through Convert.ToInt32, so a non-numeric value
        /// throws a FormatException that ends the report in Render's catch.
        /// </summary>
        private void ActiveTicketsReportForOrganisation(HtmlTextWriter output, DbDataRecord organisation)
        {
            int clientId = Convert.ToInt32(organisation["CLIENT_ID"].ToString());
            int customerId = Convert.ToInt32(organisation["SITE_ID"].ToString());

            Literal ReportHeading = new Literal();
            TicketDatabase myDb = new TicketDatabase();
            myDb.OpenDatabase();
            DataView rptResults = myDb.ReportTicketSummary(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, clientId.ToString(), customerId.ToString(), 0, "MONTH");
            int nResults = rptResults.Count;

            if (nResults > 0)
            {
                // The site name is HTML-encoded because it goes into raw markup. The count picks
                // singular or plural: 1 gives "(1 active ticket)" and 4 gives "(4 active
                // tickets)".
                ReportHeading.Text = "<span class='ReportHeader'>Active Tickets for  "
                                        + HttpUtility.HtmlEncode(organisation["SITE_NAME"].ToString())
                                        + " (" + nResults.ToString() + (nResults == 1 ? " active ticket" : " active tickets") + ")</span><br>";
                ReportHeading.RenderControl(output);

                if (rptResults == null)
                {
                    throw new Exception("Access Log Results is null");
                }
                else
                {
                    // Create Datagrid Control...
                    BtReportDataGrid dg = new BtReportDataGrid();
                    dg.HeaderStyle.CssClass = "ReportColumnHeader";
                    dg.ItemStyle.CssClass = "ReportColumnItem";
                    dg.DataSource = rptResults;
                    // With automatic columns off, only the eight columns declared below appear, in
                    // this order.
                    dg.AutoGenerateColumns = false;
                    dg.BorderWidth = 0;

                    dg.Columns.Add(new BtReportBoundColumn("TICKET_NO", "TT#", 40));
                    dg.Columns.Add(new BtReportBoundColumn("CUSTOMER_SITE", "Tier2", 120));
                    dg.Columns.Add(new BtReportBoundColumn("ABSTRACT", "Summary", 220));
                    dg.Columns.Add(new BtReportBoundColumn("TICKET_STATUS", "Status"));
                    dg.Columns.Add(new BtReportBoundColumn("ASSIGNED_TO", "Assigned", 120));
                    dg.Columns.Add(new BtReportBoundColumn("CATEGORY", "Category", 50));
                    dg.Columns.Add(new BtReportBoundColumn("SEVERITY", "Sev", 15));
                    dg.Columns.Add(new BtReportBoundColumn("AGE", "Age", 15));

                    // The handler must be attached before DataBind, because ItemDataBound fires
                    // during binding. Attached later, it would leave the raw codes in the grid.
                    dg.ItemDataBound +=
                       new DataGridItemEventHandler(gridAccessReport_ItemDataBound);

                    dg.DataBind();
                    dg.RenderControl(output);

                    // The same Literal is reused to emit a line break that separates this site's
                    // grid from the next heading.
                    ReportHeading.Text = "<br>";
                    ReportHeading.RenderControl(output);
                }
            }

            myDb.CloseDatabase();
        }

        /// <summary>
        /// Writes the same report as a PDF to output: a title, then, for each matching site with
        /// tickets, a table holding a heading, the column labels and one row per ticket.
        /// PdfStandardFormat runs before myPdf is touched. myPdf.Close runs after the try/catch, so
        /// the document is finished even when an error paragraph was added.
        /// </summary>
        public void RenderPDF(Stream output)
        {
            // Create PDF doc..
            PdfStandardFormat();
            // GetInstance ties a writer for output to myPdf, and it must come before Open so that
            // the content reaches the stream.
            PdfWriter.GetInstance(myPdf, output);
            myPdf.Open();

            // -- page header
            myPdf.Add(new Paragraph("Active Tickets by Reseller"));
            myPdf.Add(spacer);

            try
            {
                UserDatabase userDb = new UserDatabase();
                userDb.OpenDatabase();
                userDb.BeginTransaction();
                IDataReader orgList = userDb.GetCustomerList(galraria.rma.Utils.CurrentLogin, 0);

                string org = Organisation.ToString();
                string cust = Customer.ToString();

                foreach (DbDataRecord customer in (IEnumerable)orgList)
                {
                    string orgId = customer["CLIENT_ID"].ToString();
                    string customerIdStr = customer["SITE_ID"].ToString();

                    if (org == "0" || (galraria.rma.Utils.Contains(orgId, org) && ((cust == "0") || (galraria.rma.Utils.Contains(customerIdStr, cust) && galraria.rma.Utils.IsNumeric(customerIdStr)))))
                    {
                        int clientId = Convert.ToInt32(customer["CLIENT_ID"].ToString());
                        int customerId = Convert.ToInt32(customer["SITE_ID"].ToString());
                        TicketDatabase myDb = new TicketDatabase();
                        myDb.OpenDatabase();
                        DataView rptResults = myDb.ReportTicketSummary(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, clientId.ToString(), customerId.ToString(), 0, "MONTH");
                        int nResults = rptResults.Count;

                        if (nResults > 0)
                        {
                            // This heading is plain text, unlike the HTML heading, because
                            // iTextSharp draws the string instead of parsing markup.
                            string strHeading = "Active Tickets for " + customer["SITE_NAME"].ToString()
                                                + " (" + nResults.ToString() + (nResults == 1 ? " active ticket)" : " active tickets)");


                            // Create a table for the header...
                            PdfPTable t = new PdfPTable(8);
                            // Each entry is a unit count times pageWidthPoints/650. That common
                            // factor cancels in the ratios, so only the units set the proportions.
                            // They sum to 680, so Summary takes 220/680, about 32%, of the table.
                            t.SetWidthPercentage(new float[] { 40 * pageWidthPoints / 650,
                                                               120 * pageWidthPoints / 650,
                                                               220 * pageWidthPoints / 650,
                                                               100 * pageWidthPoints / 650,
                                                                70 * pageWidthPoints / 650,
                                                                50 * pageWidthPoints / 650,
                                                                35 * pageWidthPoints / 650,
                                                                45 * pageWidthPoints / 650
                            }, myPdf.PageSize);

                            // The heading cell spans all eight columns and fills the table's first
                            // row on its own.
                            PdfPCell header = MakeCell(strHeading, tableHeaderColour, tableHeaderFont);
                            header.Colspan = 8;
                            t.AddCell(header);

                            if (rptResults == null)
                            {
                                throw new Exception("Access Log Results is null");
                            }
                            else
                            {
                                // Cells fill the table left to right, eight per row. The label row
                                // and every ticket row must add exactly eight cells, or later
                                // cells slip into the wrong columns.
                                t.AddCell(MakeCell("TT#", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Tier2", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Summary", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Status", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Assigned", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Category", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Sev", subHeaderColour, subHeaderFont));
                                t.AddCell(MakeCell("Age", subHeaderColour, subHeaderFont));

                                foreach (DataRowView r in rptResults)
                                {
                                    // Severity "10", "20" and "30" map to LOW, MED and HI, each
                                    // with its own background. Any other value keeps cellColour
                                    // and prints "?".
                                    string strSev = "?";
                                    Color col = cellColour;
                                    switch (r["SEVERITY"].ToString())
                                    {
                                        case "10":
                                            col = new Color(System.Drawing.Color.White);
                                            strSev = "LOW";
                                            break;
                                        case "20":
                                            col = new Color(System.Drawing.Color.Pink);
                                            strSev = "MED";
                                            break;
                                        case "30":
                                            col = new Color(System.Drawing.Color.Orange);
                                            strSev = "HI";
                                            break;
                                    }

                                    // Convert.ToString turns a DBNull field into an empty string
                                    // instead of throwing. Status and category are printed as
                                    // stored, without the XML label lookup that the HTML grid
                                    // applies.
                                    t.AddCell(MakeCell(Convert.ToString(r["TICKET_NO"]), col, cellFont));
                                    t.AddCell(MakeCell(Convert.ToString(r["CUSTOMER_SITE"]), col, cellFont));
                                    t.AddCell(MakeCell(Convert.ToString(r["ABSTRACT"]), col, cellFont));        // col 3 - summary
                                    t.AddCell(MakeCell(Convert.ToString(r["TICKET_STATUS"]), col, cellFont));    // col 4 - status
                                    t.AddCell(MakeCell(Convert.ToString(r["ASSIGNED_TO"]), col, cellFont));     // col 5 - assigned to
                                    t.AddCell(MakeCell(Convert.ToString(r["CATEGORY"]), col, cellFont));         // col 6 - category
                                    t.AddCell(MakeCell(strSev, col, cellFont));    // col 7 - severity
                                    t.AddCell(MakeCell(Convert.ToString(r["AGE"]), col, cellFont));             // col 8 - age
                                }

                                myPdf.Add(t);
                                myPdf.Add(spacer);
                            }
                        }

                        // Each site's TicketDatabase is closed whether or not it returned rows.
                        myDb.CloseDatabase();
                    }
                }

                userDb.CloseDatabase();
            }
            catch (Exception ex)
            {
                // The error text becomes a paragraph inside the PDF itself, because output here is
                // the PDF stream.
                myPdf.Add(new Paragraph("ERROR - " + ex.Message));
            }

            myPdf.Close();
        }
    }  // end class
}  // end namespace
