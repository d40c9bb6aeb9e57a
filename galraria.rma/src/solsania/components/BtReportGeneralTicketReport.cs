/*
 * Renders a ticket report as HTML or as a PDF, with one section per customer site that passes the
 * organisation and site filters and has tickets in the date range. Render and RenderPDF walk the
 * same customer list from UserDatabase.GetCustomerList and apply the same filter. For each
 * matching site they query TicketDatabase.ReportTicketBySummaryAdvanced once, with the dates and
 * the status list from GenerateStatusList. The HTML path hands each site to
 * ActiveTicketsReportForOrganisation, which binds the rows to a report grid, while the PDF path
 * builds an iTextSharp table inline. Both catch any exception and print its message in place of
 * the rest of the report.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;

using iTextSharp.text;
using iTextSharp.text.xml;
using iTextSharp.text.pdf;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtReportActiveTickets runat=server></{0}:BtReportActiveTickets>")]
    public class BtReportGeneralTicketReport : BtReportBaseClass
    {
        /// <summary>
        /// Builds the title from the start and end dates and, in brackets, the label that
        /// ReportStatusFilter.xml gives the current StatusFilter value. It runs after base.OnInit,
        /// so both renderers read the finished title.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ReportTitle = "Ticket report "+ StartDate.ToLongDateString() + " - "+ EndDate.ToLongDateString();
            ReportTitle+= " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) +"]";
        }

        /// <summary>
        /// Writes the title, then one section for each customer record that passes the filters. Any
        /// exception stops the loop, and its message is HTML-encoded and written straight to the
        /// HTTP response rather than through output.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                output.Write("<span class=\"ReportTitle\">" + ReportTitle + "</span><br><br>");

                // open the database . . .
                UserDatabase userDB = new UserDatabase();
                userDB.OpenDatabase();

                IDbTransaction trans = userDB.BeginTransaction();
                // The customer list is read for the current login, and each record supplies the
                // CLIENT_ID, SITE_ID and SITE_NAME used below.
                IDataReader reader = userDB.GetCustomerList(galraria.rma.Utils.CurrentLogin, 0);
                // Converted once before the loop and reused for every record.
                string orgList = Organisation.ToString();
                string custList = Customer.ToString();
                foreach (DbDataRecord record in (IEnumerable)reader)
                {
                    string CurrOrg = record["CLIENT_ID"].ToString();
                    string CurrSite = record["SITE_ID"].ToString();
                    // The organisation and site lists are each applied unless "0", and a site id must
                    // also be numeric to match the site list.
                    if (((orgList == "0") || (galraria.rma.Utils.Contains(CurrOrg, orgList))) &&
                                            ((custList == "0") || ((galraria.rma.Utils.Contains(CurrSite, custList)) && galraria.rma.Utils.IsNumeric(CurrSite)))) // changed to accomodate multi-site selection
                    {
                        // Each matching site gets its own section, and a site with no tickets in
                        // range writes nothing.
                        ActiveTicketsReportForOrganisation(output, CurrOrg, CurrSite, record);
                    }
                }
                // Closed before the commit and the database close, so the reader no longer holds
                // the connection they use.
                reader.Close();
                trans.Commit();
                userDB.CloseDatabase();
            }
            catch (Exception exc)
            {
                HttpContext.Current.Response.Write("ERROR - " + HttpUtility.HtmlEncode(exc.Message));
            }
        }

        /// <summary>
        /// Queries the tickets of one organisation and site for the date range and status list.
        /// When there is at least one ticket, it writes a header with the HTML-encoded site name
        /// and count, then the bound grid, then a blank gap. The ticket database is opened and
        /// closed inside each call, so a report over five matching sites opens it five times.
        /// </summary>
        private void ActiveTicketsReportForOrganisation(HtmlTextWriter output, string CurrOrg, string CurrSite, System.Data.Common.DbDataRecord record)
        {
            Literal literal = new Literal();
            string orgList = Organisation.ToString();
            string custList = Customer.ToString();
            string projectCode = "";   // not currently used
            string selectedTicketStatusList = GenerateStatusList();

            if (orgList == "0") orgList = "ALL";
            if (custList == "0") custList = "ALL";
            TicketDatabase dbTicket = new TicketDatabase();
            dbTicket.OpenDatabase();
            DataView activeTicketView = dbTicket.ReportTicketBySummaryAdvanced(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, CurrOrg, CurrSite, 0, projectCode, "", selectedTicketStatusList);
            int ticketCount = activeTicketView.Count;
            if (ticketCount > 0)
            {
            // A count of exactly 1 gives the singular wording and any larger count the plural; a
            // count of 0 never reaches this line.
            literal.Text = "<span class=\"ReportHeader\">&nbsp;&nbsp;Report for " + HttpUtility.HtmlEncode(record["SITE_NAME"].ToString()) + " (" + ticketCount + " " + (ticketCount != 1 ? " active tickets" : " active ticket") + ")&nbsp;&nbsp;&nbsp;&nbsp;</span>";
            literal.RenderControl(output);
            // Create the standard web control for the report
            if (activeTicketView == null)
            {
                throw new Exception("Access Log Results is null");
            }

            BtReportDataGrid dg = new BtReportDataGrid();
            dg.HeaderStyle.CssClass = "ReportColumnHeader";
            dg.ItemStyle.CssClass = "ReportColumnItem";
            dg.DataSource = activeTicketView;
            // Columns are listed explicitly, so only these eight fields appear, in this order,
            // whatever else the view carries.
            dg.AutoGenerateColumns = false;
            dg.BorderWidth = 1;
            dg.CellPadding = 4;
            dg.BorderColor = System.Drawing.Color.White;
            dg.GridLines = GridLines.Horizontal;
            dg.Columns.Add(new BtReportBoundColumn("TICKET_NO", "TT#", 40));
            dg.Columns.Add(new BtReportBoundColumn("CUSTOMER_SITE", "Tier2"));
            dg.Columns.Add(new BtReportBoundColumn("ABSTRACT", "Summary"));
            dg.Columns.Add(new BtReportBoundColumn("TICKET_STATUS", "Status"));
            dg.Columns.Add(new BtReportBoundColumn("ASSIGNED_TO", "Owner", 120));
            dg.Columns.Add(new BtReportBoundColumn("CATEGORY", "Category"));
            dg.Columns.Add(new BtReportBoundColumn("SEVERITY", "Sev", 15));
            dg.Columns.Add(new BtReportBoundColumn("AGE", "Age", 15));
            // Attached before DataBind because ItemDataBound fires during binding. A handler added
            // after DataBind would see none of the rows.
            dg.ItemDataBound += new DataGridItemEventHandler(standardTicketReport_ItemDataBound);
            dg.DataBind();
            RenderReportBody(output, dg);

            literal.Text = "<br><br>";
            literal.RenderControl(output);
            }
            // Closed whether or not the site had any tickets.
            dbTicket.CloseDatabase();
        }

        /// <summary>
        /// Writes the same per-site report as a landscape A4 PDF to the given stream.
        /// PdfStandardFormat is called before any cell is made, and the title goes in before the
        /// try, so it is present even when the data step fails.
        /// </summary>
        public void RenderPDF(System.IO.Stream output)
        {
            PdfStandardFormat();
            iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4.Rotate());
            // Usable width between the margins, from which the column widths below are scaled. If
            // each margin is 36 points, rotated A4 at 842 points wide leaves 770.
            float realWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            // The writer is bound before Open, so every later Add goes into the stream.
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            document.Open();
            document.Add(new iTextSharp.text.Paragraph("     " + ReportTitle + "\n\n"));
            try
            {
                UserDatabase userDB = new UserDatabase();
                userDB.OpenDatabase();
                IDbTransaction trans = userDB.BeginTransaction();
                IDataReader reader = userDB.GetCustomerList(galraria.rma.Utils.CurrentLogin, 0);
                string orgList = Organisation.ToString();
                string custList = Customer.ToString();
                string projectCode = "";   // not currently used
                string selectedTicketStatusList = GenerateStatusList();

                foreach (DbDataRecord record in (IEnumerable)reader)
                {
                    string CurrOrg = record["CLIENT_ID"].ToString();
                    string CurrSite = record["SITE_ID"].ToString();
                    // Same organisation and site test as Render, split into two nested conditions.
                    if ((orgList == "0") || (galraria.rma.Utils.Contains(CurrOrg, orgList)))
                    {
                        if ((custList == "0") || ((galraria.rma.Utils.Contains(CurrSite, custList)) && galraria.rma.Utils.IsNumeric(CurrSite))) // changed to accomodate multi-site selection
                        {
                            TicketDatabase dbTicket = new TicketDatabase();
                            dbTicket.OpenDatabase();

                            DataView activeTicketView = dbTicket.ReportTicketBySummaryAdvanced(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, CurrOrg, CurrSite, 0, projectCode, "", selectedTicketStatusList);
                            int ticketCount = activeTicketView.Count;
                            if (ticketCount > 0)
                            {
                                string title = "Report for " + record["SITE_NAME"].ToString() + " (" + ticketCount + (ticketCount != 1 ? " tickets" : " ticket") + ")";
                                PdfPTable table = new PdfPTable(8);
                                // Widths are in units of realWidth/650, in the ratio
                                // 40:120:220:100:70:50:35:45, and these units add to 680. With
                                // realWidth 770, the TT# column is about 47.4 points and Summary
                                // about 260.6.
                                table.SetWidthPercentage(new float[] { 40 * realWidth / 650f, 120 * realWidth / 650f, 220 * realWidth / 650f, 100 * realWidth / 650f, 70 * realWidth / 650f, 50 * realWidth / 650f, 35 * realWidth / 650f, 45 * realWidth / 650f }, document.PageSize);

                                PdfPCell cell = MakeCell(title, tableHeaderColour, tableHeaderFont);
                                // The title cell spans all eight columns, so it fills the first
                                // row by itself.
                                cell.Colspan = 8;
                                table.AddCell(cell);

                                if (activeTicketView == null)
                                {
                                    throw new Exception("Access Log Results is null");
                                }

                                // add column headings
                                table.AddCell(MakeCell("TT#", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Tier2", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Summary", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Status", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Assigned", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Category", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Sev", subHeaderColour, subHeaderFont));
                                table.AddCell(MakeCell("Age", subHeaderColour, subHeaderFont));
                                // Each ticket adds exactly eight cells, one full row, which keeps
                                // the cells under their headings.
                                foreach (DataRowView drv in activeTicketView)
                                {
                                    string SeverityDisplay = "?";
                                    iTextSharp.text.Color cellColor = cellColour;
                                    // Severity codes "10", "20" and "30" give LOW, MED and HI,
                                    // with pale green, yellow and red backgrounds for the whole
                                    // row. Any other value keeps cellColour and shows "?".
                                    switch (drv["SEVERITY"].ToString())
                                    {
                                        case "10":
                                            cellColor = new iTextSharp.text.Color(System.Drawing.Color.FromArgb(212, 255, 212));
                                            SeverityDisplay = "LOW";
                                            break;
                                        case "20":
                                            cellColor = new iTextSharp.text.Color(System.Drawing.Color.FromArgb(255, 255, 168));
                                            SeverityDisplay = "MED";
                                            break;
                                        case "30":
                                            cellColor = new iTextSharp.text.Color(System.Drawing.Color.FromArgb(255, 212, 212));
                                            SeverityDisplay = "HI";
                                            break;
                                    }
                                    // Convert.ToString turns a DBNull field into an empty string
                                    // instead of throwing.
                                    table.AddCell(MakeCell(Convert.ToString(drv["TICKET_NO"]), cellColor, cellFont));
                                    table.AddCell(MakeCell(Convert.ToString(drv["CUSTOMER_SITE"]), cellColor, cellFont));
                                    table.AddCell(MakeCell(Convert.ToString(drv["ABSTRACT"]), cellColor, cellFont));
                                    table.AddCell(MakeCell(Convert.ToString(drv["TICKET_STATUS"]), cellColor, cellFont));
                                    table.AddCell(MakeCell(Convert.ToString(drv["ASSIGNED_TO"]), cellColor, cellFont));
                                    table.AddCell(MakeCell(Convert.ToString(drv["CATEGORY"]), cellColor, cellFont));
                                    table.AddCell(MakeCell(SeverityDisplay, cellColor, cellFont));
                                    table.AddCell(MakeCell(Convert.ToString(drv["AGE"]), cellColor, cellFont));
                                }
                                document.Add(table);
                                // A blank paragraph separates one site's table from the next.
                                document.Add(new iTextSharp.text.Paragraph("\n"));
                            }
                            dbTicket.CloseDatabase();
                        }
                    }
                }
                userDB.CloseDatabase();
            }
            catch (Exception e)
            {
                document.Add(new iTextSharp.text.Paragraph("ERROR - " + e.Message));
            }
            // Closing finishes the PDF after an error too.
            document.Close();
        }
    }
}
