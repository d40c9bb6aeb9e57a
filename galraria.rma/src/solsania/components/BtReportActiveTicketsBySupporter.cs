/*
 * Holds two report controls built on the same base class. BtReportActiveTicketsBySupporter lists,
 * for each support user visible to the current login, that user's tickets in the StartDate to
 * EndDate range, filtered by the status list from GenerateStatusList. Its OnInit builds the title
 * that both its HTML Render and its PDF RenderPDF print. BtAgentReport shows the agent log for the
 * same date range, as one plain grid or as one nine-column PDF table built with its own borderless
 * MakeCell. Each method opens its database objects per call or per user and reports a failure as
 * an "ERROR - " line in the page or PDF.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Web;


namespace solsania.components
{
    /// <summary>
    /// Active Tickets by Supporter Report
    /// </summary>
    [DefaultProperty("Text"), 
         ToolboxData("<{0}:BtReportActiveTicketsBySupporter runat=server></{0}:BtReportActiveTicketsBySupporter>")]

    public class BtReportActiveTicketsBySupporter : BtReportBaseClass
    {
        /// <summary>
        /// Runs before Render in the control life cycle, so ReportTitle is ready for both outputs.
        /// base.OnInit is called first so that base-class setup comes before the title is built.
        /// The status part is StatusFilter's label from ReportStatusFilter.xml in brackets, so a
        /// label L makes the title end " [L]".
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Report Title comprises of the title plus any date period...
            ReportTitle = "Tickets per Supporter " + StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString();
            // ToLongDateString follows the current culture, so the wording of both dates in the
            // title varies with it.
            ReportTitle += " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) + "]";
        }

        protected override void Render(HtmlTextWriter output)
        {
            Literal ReportHeading = new Literal();

            try
            {
                // The title is written once, before any user section, even when no user has
                // tickets. It is written without encoding.
                output.Write("<span class=\"ReportTitle\">" + ReportTitle + "</span><br><br>");

                UserDatabase userDb = new UserDatabase();
                userDb.OpenDatabase();
                // One section per support user; each user gets its own TicketDatabase, which is
                // opened, queried and closed inside the loop.
                DataView orgList = userDb.GetValidSupportUsers(galraria.rma.Utils.CurrentLogin);

                foreach (DataRowView user in orgList)
                {
                    // default filters...
                    string project = "";
                    // Only personId and filterId vary from call to call; the remaining filter
                    // arguments stay empty strings.
                    string filterId = GenerateStatusList();

                    // PERSON_ID goes through Convert.ToInt32, so a non-numeric value throws and
                    // ends the whole report in the catch below.
                    int personId = Convert.ToInt32(user.Row["PERSON_ID"].ToString());

                    TicketDatabase ticketDb = new TicketDatabase();
                    ticketDb.OpenDatabase();
                    DataView rptResults = ticketDb.ReportTicketBySummaryAdvanced(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, "", "", personId, project, "", filterId);
                    int nReturns = rptResults.Count;

                    // Users with no tickets get no heading or grid in HTML, whereas RenderPDF
                    // still prints a header-only table for them.
                    if (nReturns > 0)
                    {

                        // Forenames, last name and username are HTML-encoded because they go into
                        // markup. A user with 1 ticket reads "(1 ticket)", and one with 3 reads
                        // "(3 tickets)".
                        ReportHeading.Text = "<span class=\"ReportHeader\">&nbsp;&nbsp;&nbsp; "
                                        + HttpUtility.HtmlEncode(user.Row["FORENAMES"].ToString()) + " " + HttpUtility.HtmlEncode(user.Row["LAST_NAME"].ToString()) + " [" + HttpUtility.HtmlEncode(user.Row["USERNAME"].ToString()) + "]  ("
                                        + nReturns.ToString() + (nReturns == 1 ? " ticket" : " tickets") + ")&nbsp;&nbsp;&nbsp;&nbsp;</span>";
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
                            dg.AutoGenerateColumns = false;
                            // A white one-pixel border with horizontal grid lines only separates
                            // the rows without vertical rules.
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

                            // The inherited standardTicketReport_ItemDataBound handler must be
                            // attached before DataBind to act on the rows as they bind.
                            dg.ItemDataBound += new DataGridItemEventHandler(standardTicketReport_ItemDataBound);
                            dg.DataBind();

                            // The bound grid is written through the inherited RenderReportBody
                            // instead of dg.RenderControl.
                            RenderReportBody(output, dg);

                            ReportHeading.Text = "<br>";
                            ReportHeading.RenderControl(output);
                        }
                    }

                    ticketDb.CloseDatabase();
                }

                userDb.CloseDatabase();
            }
            catch (Exception e)
            {
                // Errors also print the stack trace after a <BR>, into the same response that
                // holds the partial report.
                HttpContext.Current.Response.Write("ERROR - " + e.Message + "<BR>" + e.StackTrace);
            }
        }

        /// <summary>
        /// Render - PDF version of report
        /// </summary>
        public void RenderPDF(Stream output)
        {
            // PdfStandardFormat is still called, and the colours and fonts used below are
            // inherited members. The document itself is the local myDoc in A4 landscape.
            PdfStandardFormat();
            Document myDoc = new Document(PageSize.A4.Rotate());
            // This is the usable width between the margins. With iTextSharp's default 36-point
            // margins, A4 landscape gives 842 − 72 = 770 points. It is used only to scale the
            // column widths below.
            float pageWidthPoints = myDoc.PageSize.Width - myDoc.LeftMargin - myDoc.RightMargin;
            PdfWriter.GetInstance(myDoc, output);
            myDoc.Open();

            // -- page header
            myDoc.Add(new Paragraph("     " + ReportTitle + "\n\n"));

            try
            {
                // get list of personnel
                UserDatabase userDb = new UserDatabase();
                userDb.OpenDatabase();
                DataView orgList = userDb.GetValidSupportUsers(galraria.rma.Utils.CurrentLogin);

                foreach (DataRowView user in orgList)
                {
                    int clientId = Convert.ToInt32(user.Row["CLIENT_ID"].ToString());
                    int customerId = Convert.ToInt32(user.Row["SITE_ID"].ToString());
                    int personId = Convert.ToInt32(user.Row["PERSON_ID"].ToString());

                    // default filters...
                    string project = "";
                    string filterId = GenerateStatusList();

                    TicketDatabase ticketDb = new TicketDatabase();
                    ticketDb.OpenDatabase();
                    DataView rptResults = ticketDb.ReportTicketBySummaryAdvanced(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, "", "", personId, project, "", filterId);

                    int nReturns = rptResults.Count;
                    // The heading is built for every user, so a user with no tickets still gets a
                    // table reading "(0 tickets)".
                    string strHeader = user.Row["FORENAMES"].ToString() + " " + user.Row["LAST_NAME"].ToString() + " [" + user.Row["USERNAME"].ToString() + "]  ("
                                        + nReturns.ToString() + (nReturns == 1 ? " ticket)" : " tickets)");

                    // Create a table for each user...
                    PdfPTable t = new PdfPTable(7);
                    // The units sum to 650, and the shared pageWidthPoints/650 factor cancels, so
                    // Summary gets 270/650, about 42%, of the table width. There is no owner
                    // column because the heading already names the user.
                    t.SetWidthPercentage(new float[] { 40 * pageWidthPoints / 650,
                                                       120 * pageWidthPoints / 650,
                                                       270 * pageWidthPoints / 650,
                                                        80 * pageWidthPoints / 650,
                                                        60 * pageWidthPoints / 650,
                                                        35 * pageWidthPoints / 650,
                                                        45 * pageWidthPoints / 650
                                        }, myDoc.PageSize);

                    // The heading spans all seven columns as the table's first row.
                    PdfPCell header = MakeCell(strHeader, tableHeaderColour, tableHeaderFont);
                    header.Colspan = 7;
                    t.AddCell(header);

                    // Column labels and ticket rows are added only when the user has tickets;
                    // otherwise the table holds only the heading.
                    if (nReturns > 0)
                    {
                        if (rptResults == null)
                        {
                            throw new Exception("Access Log Results is null");
                        }

                        else
                        {
                            // Seven labels, then seven cells per ticket. The counts must match
                            // PdfPTable(7), or cells shift into the wrong columns.
                            t.AddCell(MakeCell("TT#", subHeaderColour, subHeaderFont));
                            t.AddCell(MakeCell("Tier2", subHeaderColour, subHeaderFont));
                            t.AddCell(MakeCell("Summary", subHeaderColour, subHeaderFont));
                            t.AddCell(MakeCell("Status", subHeaderColour, subHeaderFont));
                            t.AddCell(MakeCell("Category", subHeaderColour, subHeaderFont));
                            t.AddCell(MakeCell("Sev", subHeaderColour, subHeaderFont));
                            t.AddCell(MakeCell("Age", subHeaderColour, subHeaderFont));

                            foreach (DataRowView r in rptResults)
                            {
                                string strSev = "?";
                                Color col = cellColour;
                                // Severity "10", "20" and "30" give LOW, MED and HI on pale green,
                                // pale yellow and pale red backgrounds. Anything else keeps
                                // cellColour and shows "?".
                                switch (r["SEVERITY"].ToString())
                                {
                                    case "10":
                                        col = new Color(System.Drawing.Color.FromArgb(212, 255, 212));
                                        strSev = "LOW";
                                        break;
                                    case "20":
                                        col = new Color(System.Drawing.Color.FromArgb(255, 255, 168));
                                        strSev = "MED";
                                        break;
                                    case "30":
                                        col = new Color(System.Drawing.Color.FromArgb(255, 212, 212));
                                        strSev = "HI";
                                        break;
                                }

                                // Convert.ToString turns a DBNull field into an empty string
                                // instead of throwing.
                                t.AddCell(MakeCell(Convert.ToString(r["TICKET_NO"]), col, cellFont));
                                t.AddCell(MakeCell(Convert.ToString(r["CUSTOMER_SITE"]), col, cellFont));
                                t.AddCell(MakeCell(Convert.ToString(r["ABSTRACT"]), col, cellFont));        // col 3 - summary
                                t.AddCell(MakeCell(Convert.ToString(r["TICKET_STATUS"]), col, cellFont));    // col 4 - status
                                t.AddCell(MakeCell(Convert.ToString(r["CATEGORY"]), col, cellFont));         // col 5 - category
                                t.AddCell(MakeCell(strSev, col, cellFont));    // col 6 - severity
                                t.AddCell(MakeCell(Convert.ToString(r["AGE"]), col, cellFont));             // col 7 - age
                            }
                        }
                    }

                    // The ticket connection is closed before the table is added; the rows have
                    // already been copied into the table from the DataView.
                    ticketDb.CloseDatabase();

                    // Every user adds a table, followed by a blank paragraph as spacing.
                    myDoc.Add(t);
                    myDoc.Add(new Paragraph("\n"));
                }

                userDb.CloseDatabase();
            }
            catch (Exception e)
            {
                myDoc.Add(new Paragraph("ERROR - " + e.Message));
            }

            // Close runs after the catch, so the document is finished even when an error paragraph
            // was added.
            myDoc.Close();
        }
    }

    /// <summary>
    /// Agent Report
    /// </summary>
    [DefaultProperty("Text"), 
         ToolboxData("<{0}:BtAgentReport runat=server></{0}:BtAgentReport>")]

    public class BtAgentReport : BtReportBaseClass
    {
        /// <summary>
        /// Binds the agent log for StartDate to EndDate to a grid with nine explicit columns and
        /// writes it to output. No row handler is attached, so values appear as returned. A null
        /// result is turned into an exception so that it reaches the same error line as a database
        /// failure.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                UserDatabase userDb = new UserDatabase();
                userDb.OpenDatabase();
                DataSet rptResults = userDb.GetAgentLog(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, 0);

                if (rptResults == null)
                {
                    throw new Exception("Agent Log Results is null");
                }
                else
                {
                    BtReportDataGrid dg = new BtReportDataGrid();
                    // A DataSet source with no DataMember binds its first table, which is the same
                    // Tables[0] that RenderPDF reads.
                    dg.DataSource = rptResults;
                    dg.AutoGenerateColumns = false;

                    dg.Columns.Add(new BtReportBoundColumn("AGENT_ID", "Agent"));
                    // Two columns share the header "Name", AgentName and CONTACT_NAME; the PDF
                    // labels the second one "Contact".
                    dg.Columns.Add(new BtReportBoundColumn("AgentName", "Name"));
                    dg.Columns.Add(new BtReportBoundColumn("AgentDescription", "Description"));
                    dg.Columns.Add(new BtReportBoundColumn("AgentLivery", "Livery"));
                    dg.Columns.Add(new BtReportBoundColumn("REFERRER_PATH", "Referrer"));
                    dg.Columns.Add(new BtReportBoundColumn("CONTACT_NAME", "Name"));
                    dg.Columns.Add(new BtReportBoundColumn("ORIGINAL_EMAIL", "EMail"));

                    dg.Columns.Add(new BtReportBoundColumn("CONTACT_PHONE", "Phone"));
                    dg.Columns.Add(new BtReportBoundColumn("DATETIME_CREATED", "Created"));

                    dg.DataBind();

                    dg.RenderControl(output);

                    userDb.CloseDatabase();
                }
            }
            catch (Exception e)
            {
                HttpContext.Current.Response.Write("ERROR - " + e.Message);
            }
        }

        /// <summary>
        /// Builds its own spacer, colours and fonts locally instead of calling PdfStandardFormat.
        /// It then writes a title and a nine-column table in A4 landscape, made of a full-width
        /// heading row, a label row and one row per log entry.
        /// </summary>
        public void RenderPDF(Stream output)
        {
            Paragraph spacer = new Paragraph();
            spacer.SpacingAfter = 5;
            // The heading is white 12-point Helvetica on dark green. Column labels are bold
            // dark-green 10-point on pale yellow. Cells are black 8-point on a transparent
            // background.
            Color reportHeaderColour = new Color(29, 118, 89);
            Font reportHeaderFont = new Font(iTextSharp.text.Font.HELVETICA, 12, iTextSharp.text.Font.NORMAL, new Color(255, 255, 255));
            Color tableHeaderColour = new Color(255, 255, 204);
            Font tableHeaderFont = new Font(iTextSharp.text.Font.HELVETICA, 10, iTextSharp.text.Font.BOLD, new Color(51, 102, 0));
            Color cellColour = new Color(System.Drawing.Color.Transparent);
            Font cellFont = new Font(iTextSharp.text.Font.HELVETICA, 8, iTextSharp.text.Font.NORMAL, new Color(System.Drawing.Color.Black));

            Document myDoc = new Document(PageSize.A4.Rotate());
            // This is the usable width between the margins, used only to scale the column widths
            // below.
            float pageWidthPoints = myDoc.PageSize.Width - myDoc.LeftMargin - myDoc.RightMargin;
            PdfWriter.GetInstance(myDoc, output);
            myDoc.Open();

            // -- page header
            myDoc.Add(new Paragraph("Agent Report"));
            myDoc.Add(spacer);

            try
            {
                UserDatabase userDb = new UserDatabase();
                userDb.OpenDatabase();
                DataView supportTeam = userDb.GetValidSupportUsers(galraria.rma.Utils.CurrentLogin);

                DataSet rptResults = userDb.GetAgentLog(galraria.rma.Utils.CurrentLogin, StartDate, EndDate, 0);

                if (rptResults == null)
                {
                    throw new Exception("Agent Log Results is null");
                }
                else
                {
                    string strHeading = "Agents";

                    // Create a table for the header...
                    PdfPTable t = new PdfPTable(9);
                    // The units sum to 580, and the shared factor cancels, so Description gets
                    // 110/580, about 19%, and ID gets 20/580, about 3%, of the table width.
                    t.SetWidthPercentage(new float[] { 20 * pageWidthPoints / 650,
                                                       80 * pageWidthPoints / 650,
                                                      110 * pageWidthPoints / 650,
                                                       50 * pageWidthPoints / 650,
                                                       80 * pageWidthPoints / 650,
                                                       70 * pageWidthPoints / 650,
                                                       70 * pageWidthPoints / 650,
                                                       50 * pageWidthPoints / 650,
                                                       50 * pageWidthPoints / 650
                                        }, myDoc.PageSize);

                    // The heading spans all nine columns as the first row.
                    PdfPCell header = MakeCell(strHeading, reportHeaderColour, reportHeaderFont);
                    header.Colspan = 9;
                    t.AddCell(header);

                    // Nine labels, and nine cells per log row, keep every row aligned with
                    // PdfPTable(9).
                    t.AddCell(MakeCell("ID", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Name", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Description", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Livery", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Referrer", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Contact", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Email", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("phone", tableHeaderColour, tableHeaderFont));
                    t.AddCell(MakeCell("Created", tableHeaderColour, tableHeaderFont));

                    // Reads Tables[0] directly. An empty first table yields only the heading and
                    // label rows, and a DataSet with no tables throws here and lands in the catch.
                    foreach (DataRow r in rptResults.Tables[0].Rows)
                    {
                        t.AddCell(MakeCell(Convert.ToString(r["AGENT_ID"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["AgentName"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["AgentDescription"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["AgentLivery"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["REFERRER_PATH"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["CONTACT_NAME"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["ORIGINAL_EMAIL"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["CONTACT_PHONE"]), cellColour, cellFont));
                        t.AddCell(MakeCell(Convert.ToString(r["DATETIME_CREATED"]), cellColour, cellFont));
                    }

                    myDoc.Add(t);

                    userDb.CloseDatabase();
                }
            }
            catch (Exception e)
            {
                myDoc.Add(new Paragraph("ERROR - " + e.Message));
            }

            myDoc.Close();
        }

        /// <summary>
        /// Wraps the text in a Phrase with the given font and fills the background with useColor.
        /// Setting Border to 0 clears every side, so tables built from these cells have no rules.
        /// </summary>
        private PdfPCell MakeCell(string cellText, Color useColor, Font useFont)
        {
            PdfPCell theCell = new PdfPCell(new Phrase(cellText, useFont));
            theCell.BackgroundColor = useColor;
            theCell.Border = 0;

            return theCell;
        }
    }  // end class
}
