/*
 * Base for grouped ticket reports. It reads a list of groups from an XML config file and keeps
 * those whose authority list admits the current user's access level. It then renders one section
 * for each group that has tickets, as HTML or as PDF. OnInit fills the shared protected fields,
 * and subclasses override it, call it, then replace the title, config file, grouping column and
 * filter lists for their own grouping. Render and RenderPDF read those fields, turn an
 * organisation or site list of "0" into "ALL", and pass each group's VALUE with GroupBy to
 * ReportTicketBySummaryAdvanced. Errors stop the report and are printed where the rest would have
 * been.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using iTextSharp.text;
using iTextSharp.text.xml;
using iTextSharp.text.pdf;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtReportGroupedTicketsBaseClass runat=server></{0}:BtReportGroupedTicketsBaseClass>")]
    public class BtReportGroupedTicketsBaseClass : BtReportBaseClass
    {
        /// <summary>
        /// Set in OnInit and read by both renderers. It points at the XML file whose "domain" table
        /// lists the groups.
        /// </summary>
        protected string ConfigFilePath = "";
        /// <summary>
        /// Column name passed to the ticket query together with each group's VALUE.
        /// </summary>
        protected string GroupBy = "";
        /// <summary>
        /// Organisation and site lists for the query. A value of "0" is changed to "ALL" at render
        /// time, and subclasses may set "ALL" directly.
        /// </summary>
        protected string OrgList = "";
        protected string CustList = "";
        /// <summary>
        /// Ticket status list for the query, taken from GenerateStatusList or set to "ALL".
        /// </summary>
        protected string StateList = "";
        /// <summary>
        /// Current group value, overwritten on each pass of Render's loop; RenderPDF uses a local
        /// variable instead.
        /// </summary>
        protected string Category = "";

        /// <summary>
        /// Sets the defaults for grouping by category from TicketClassification.xml. Subclasses
        /// call this first and then overwrite every field it sets, so these values remain only for
        /// a control that uses this class directly.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ReportTitle = "Tickets by Category " + StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString();
            // The config path assignment shares this line with the title. The file is looked for
            // directly inside the directory that Utils.ConfigPath names.
            ReportTitle += " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) + "]";            ConfigFilePath = galraria.rma.Utils.ConfigPath + Path.DirectorySeparatorChar + "TicketClassification.xml";
            OrgList = Organisation.ToString();
            CustList = Customer.ToString();
            GroupBy = "CATEGORY";
            StateList = GenerateStatusList();
        }

        /// <summary>
        /// Reads the config file on every render, filters its groups, then queries and renders each
        /// group in file order.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            Literal literal = new Literal();
            try
            {
                output.Write("<span class=\"ReportTitle\">" + ReportTitle + "</span><br><br>");
                // This writes back to the shared fields, so a later RenderPDF call on the same
                // control sees "ALL" and leaves it unchanged.
                if (OrgList == "0") OrgList = "ALL";
                if (CustList == "0") CustList = "ALL";

                DataSet dsConfig = new DataSet();
                dsConfig.ReadXml(ConfigFilePath);   // Get config from XML file
                // Rows of the "domain" table supply VALUE for the query, LABEL for the header and
                // authority for the filter.
                DataView dv = new DataView(dsConfig.Tables["domain"]);
                string filter = "";
                // Keeps a group when its authority is empty or lists the user's access level.
                // Commas go around both sides so that only whole entries match: authority
                // "ADMIN,SUPPORT" becomes ",ADMIN,SUPPORT,", which matches "*,SUPPORT,*" but not
                // "*,SUP,*". With no LoggedInDetails in the session, the token NOLOGIN is used, so
                // only groups that list it or have no authority remain.
                if (HttpContext.Current.Session["LoggedInDetails"] != null)
                    filter += string.Format(" IIF(authority='',true, (','+authority+',' ) LIKE '*,{0},*' )", (HttpContext.Current.Session["LoggedInDetails"] as LoggedInDetails).AccessLevel);
                else
                    filter += string.Format(" IIF(authority='',true, (','+authority+',' ) LIKE '*,{0},*' )", "NOLOGIN");
                dv.RowFilter = filter;
                foreach (DataRowView drv in dv)
                {
                    // Stored in the shared Category field and then passed to the query.
                    Category = drv.Row["VALUE"].ToString();
                    TicketDatabase dbTicket = new TicketDatabase();
                    dbTicket.OpenDatabase();
                    // The whole organisation and site lists go to one query per group, instead of
                    // one query per site as in the general report.
                    DataView activeTicketView = dbTicket.ReportTicketBySummaryAdvanced(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, OrgList, CustList, 0, GroupBy, Category, StateList);
                    int ticketCount = activeTicketView.Count;
                    if (ticketCount>0)
                    {
                    // One ticket gives "(1 ticket)", and any larger count gives "(n tickets)".
                    literal.Text = "<span class='ReportHeader'>&nbsp;&nbsp;&nbsp; " + drv.Row["LABEL"].ToString() + " (" + ticketCount.ToString() + (ticketCount != 1 ? " tickets" : " ticket") + ")&nbsp;&nbsp;&nbsp;&nbsp;</span>";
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
                    // Attached before DataBind because ItemDataBound fires during binding.
                    dg.ItemDataBound += new DataGridItemEventHandler(standardTicketReport_ItemDataBound);
                    dg.DataBind();
                    RenderReportBody(output, dg);

                    literal.Text = "<br><br>";
                    literal.RenderControl(output);
                    }
                    // Closed for every group, whether or not it had tickets.
                    dbTicket.CloseDatabase();
                }
            }
            catch (Exception exc)
            {
                // The message is HTML-encoded and written to the response directly rather than
                // through output.
                HttpContext.Current.Response.Write("ERROR - " + HttpUtility.HtmlEncode(exc.Message));
            }
        }

        /// <summary>
        /// PDF version of the grouped report, with seven columns and no owner column. An exception
        /// inside the loop ends it with an error line, and the document still closes.
        /// </summary>
        public void RenderPDF(System.IO.Stream output)
        {
            // Follows the same steps as Render, but writes a landscape A4 PDF. The title and
            // spacer are added before the try, so they appear even if reading the config file
            // fails.
            PdfStandardFormat();
            iTextSharp.text.Document document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4.Rotate());
            float realWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            PdfWriter.GetInstance(document, output);
            document.Open();
            document.Add(new iTextSharp.text.Paragraph("      " + ReportTitle + "\n\n"));
            document.Add(spacer);
            try
            {
                // Same write-back as in Render, so the order in which the two renderers run does
                // not change the values passed to the query.
                if (OrgList == "0") OrgList = "ALL";
                if (CustList == "0") CustList = "ALL";
                DataSet dsConfig = new DataSet();
                dsConfig.ReadXml(ConfigFilePath);   // Get config from XML file
                DataView dv = new DataView(dsConfig.Tables["domain"]);
                string filter = "";
                if (HttpContext.Current.Session["LoggedInDetails"] != null)
                    filter += string.Format(" IIF(authority='',true, (','+authority+',' ) LIKE '*,{0},*' )", (HttpContext.Current.Session["LoggedInDetails"] as LoggedInDetails).AccessLevel);
                else
                    filter += string.Format(" IIF(authority='',true, (','+authority+',' ) LIKE '*,{0},*' )", "NOLOGIN");
                dv.RowFilter = filter;
                foreach (DataRowView drv in dv)
                {
                    // Kept local, so RenderPDF leaves the Category field untouched.
                    string currCategory = drv.Row["VALUE"].ToString();

                    // open the ticket database . . .
                    TicketDatabase dbTicket = new TicketDatabase();
                    dbTicket.OpenDatabase();
                    DataView activeTicketView = dbTicket.ReportTicketBySummaryAdvanced(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, OrgList, CustList, 0, GroupBy, currCategory, StateList);
                    int ticketCount = activeTicketView.Count;
                    if (ticketCount>0)
                    {
                    string title = drv.Row["LABEL"].ToString()+" (" + ticketCount.ToString()+(ticketCount != 1 ? " tickets)" : " ticket)");
                    iTextSharp.text.pdf.PdfPTable table = new iTextSharp.text.pdf.PdfPTable(7);
                    iTextSharp.text.pdf.PdfPTable mytable = table;
                    // The seven width units add to 650, so when scaled by realWidth/650 the
                    // columns fill exactly the usable width. With realWidth 770, the 270-unit
                    // Summary column is about 319.8 points.
                    mytable.SetWidthPercentage(new float[] { 40 * realWidth / 650f, 120 * realWidth / 650f, 270 * realWidth / 650f, 80 * realWidth / 650f, 60 * realWidth / 650f, 35 * realWidth / 650f, 45 * realWidth / 650f }, document.PageSize);

                    PdfPCell cell = MakeCell(title, tableHeaderColour, tableHeaderFont);
                    // The title cell spans all seven columns and fills the first row.
                    cell.Colspan = 7;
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
                    table.AddCell(MakeCell("Category", subHeaderColour, subHeaderFont));
                    table.AddCell(MakeCell("Sev", subHeaderColour, subHeaderFont));
                    table.AddCell(MakeCell("Age", subHeaderColour, subHeaderFont));
                    foreach (DataRowView drvv in activeTicketView)
                    {
                        string SeverityDisplay = "?";
                        iTextSharp.text.Color cellColor = cellColour;
                        // Same mapping as the general report: "10", "20" and "30" give LOW, MED
                        // and HI with tinted rows, and anything else shows "?" on cellColour.
                        switch (drvv["SEVERITY"].ToString())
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
                        // Convert.ToString turns a DBNull field into an empty string.
                        table.AddCell(MakeCell(Convert.ToString(drvv["TICKET_NO"]), cellColor, cellFont));
                        table.AddCell(MakeCell(Convert.ToString(drvv["CUSTOMER_SITE"]), cellColor, cellFont));
                        table.AddCell(MakeCell(Convert.ToString(drvv["ABSTRACT"]), cellColor, cellFont));
                        table.AddCell(MakeCell(Convert.ToString(drvv["TICKET_STATUS"]), cellColor, cellFont));
                        table.AddCell(MakeCell(Convert.ToString(drvv["CATEGORY"]), cellColor, cellFont));
                        table.AddCell(MakeCell(SeverityDisplay, cellColor, cellFont));
                        table.AddCell(MakeCell(Convert.ToString(drvv["AGE"]), cellColor, cellFont));
                    }
                    document.Add(table);
                    // A blank paragraph separates the group tables.
                    document.Add(new iTextSharp.text.Paragraph("\n"));
                    }
                    dbTicket.CloseDatabase();
                }
            }
            catch (Exception e)
            {
                document.Add(new iTextSharp.text.Paragraph("ERROR - " + e.Message));
            }
            document.Close();
        }
    }
}
