/*
 * Two chart controls that draw bar charts of the current login's tickets by severity: one for
 * assigned tickets and one for raised tickets. Each has a nested ChartAlgorithm whose Query runs a
 * generic stored query, keeps the view in session as Series1 and clears Series2; the algorithm's
 * property reads that view back from session. Render calls Query, binds the view to a single bar
 * series, colours points 0, 1 and 2 green, orange and red, and writes a PNG to the response. They
 * handle failure differently. The assigned chart's Query logs the error and clears the session
 * keys itself. The raised chart's Query lets the exception reach Render, which then shows NoChart.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Steema.TeeChart.Styles;
using Utils=galraria.rma.Utils;

namespace solsania.components
{

    #region AssignedBySeverity
    [ToolboxData("<{0}:BtChartGenericAssignedBySeverity runat=server></{0}:BtChartGenericAssignedBySeverity>")]
    [DefaultProperty("Text")]
    public class BtChartGenericAssignedBySeverity : BtChartBaseClass
    {
        #region ChartAlgorithm definition
        /// <summary>
        /// Keeps no state of its own; the query depends only on the current login.
        /// </summary>
        public class ChartAlgorithm
        {
            public ChartAlgorithm()
            {
            }

            /// <summary>
            /// Returns null after a failed Query, because the catch there clears Series1.
            /// </summary>
            public DataView TicketsSeverity
            {
                get
                {
                    return ((DataView)(HttpContext.Current.Session["Series1"]));
                }
            }

            public void Query()
            {
                try
                {
                    TicketDatabase Db = new TicketDatabase();
                    Db.OpenDatabase();
                    // The zeros fill the generic query's other positional parameters, so only the
                    // login and the procedure name vary.
                    DataView ResultsTicketsSeverity = Db.ChartGenericGetQueryA(Utils.CurrentLogin, 0, 0, "SDS_GRAPH_TICKETS_BY_SEVERITY");
                    // Stored before the null check; if anything fails, the catch below sets both
                    // keys to null again.
                    HttpContext.Current.Session["Series1"] = ResultsTicketsSeverity;
                    HttpContext.Current.Session["Series2"] = null;
                    if (ResultsTicketsSeverity == null)
                    {
                        // Caught inside this method rather than in Render, so Query returns
                        // normally after logging.
                        throw new Exception("Result is null");
                    }
                    Db.CloseDatabase();
                }
                catch (Exception error)
                {
                    // With Series1 cleared, the export button writes nothing for this chart.
                    HttpContext.Current.Session["Series1"] = null;
                    HttpContext.Current.Session["Series2"] = null;
                    // Logs the message and stack trace joined by <br>, tagged with this control's
                    // name.
                    Utils.DebugTrace(Utils.Severity.Error, "", "BtChartGenericAssignedBySeverity - " + error.Message + "<br>" + error.StackTrace);
                }
            }
        }
        #endregion
        
        #region Rendering

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                ChartAlgorithm w = new ChartAlgorithm();
                w.Query();
                // Because Query does not throw, this can be null when the query failed, and Render
                // carries on with chart setup.
                DataView Results = w.TicketsSeverity;

                InitialiseTeechart();

                // Create series
                tChart1.Series.Add(new Steema.TeeChart.Styles.Bar());
                teeChart.Chart.Panel.Color = System.Drawing.Color.FromArgb(242, 255, 255);
                teeChart.Chart.Panel.Bevel.Width = 0; 
                tChart1.Series[0].DataSource = Results;
                tChart1.Series[0].XValues.DataMember = "X";
                tChart1.Series[0].YValues.DataMember = "Y";
                tChart1.Series[0].LabelMember = "LABEL";
                tChart1.Series[0].Marks.Style = MarksStyles.Value;
                // Marks are hidden, so bar values are not drawn on the chart.
                tChart1.Series[0].Marks.Visible = false;
                // The colours after this line are set by point position, so the row order from the
                // query decides which bar is green, orange or red, and any bar after the third
                // keeps its default colour.
                tChart1.Axes.Left.Increment = 1;
                ((Steema.TeeChart.Styles.SeriesPoint)(tChart1.Series[0][2])).Color = System.Drawing.Color.Red;
                ((Steema.TeeChart.Styles.SeriesPoint)(tChart1.Series[0][1])).Color = System.Drawing.Color.Orange;
                ((Steema.TeeChart.Styles.SeriesPoint)(tChart1.Series[0][0])).Color = System.Drawing.Color.Green;
                if (S1Name != "") tChart1.Series[0].Title = S1Name;
                tChart1.Legend.Visible = (ShowLegend == "TRUE");

                // Write out
                MemoryStream ms = new MemoryStream();
                tChart1.Header.Text = "My Assigned Tickets by Severity";
                // Rendered into memory first, so the byte count for the response write is known.
                tChart1.Export.Image.PNG.Save(ms);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                ms.Close();
            }
            catch
            {
                // Any exception during setup or writing shows NoChart instead of the image.
                NoChart(output);
            }
        }
        #endregion
    }
  
    #endregion

    #region RaisedBySeverity
    [ToolboxData("<{0}:BtChartGenericRaisedBySeverity runat=server></{0}:BtChartGenericRaisedBySeverity>")]
    [DefaultProperty("Text")]
    public class BtChartGenericRaisedBySeverity : BtChartBaseClass
    {
        #region ChartAlgorithm definition
        /// <summary>
        /// Keeps no state; each Query reads the current login.
        /// </summary>
        public class ChartAlgorithm
        {
            public ChartAlgorithm()
            {
            }

            public DataView Results
            {
                get
                {
                    return ((DataView)(HttpContext.Current.Session["Series1"]));
                }
            }

            /// <summary>
            /// Unlike the assigned chart, this Query does not catch anything: a failed query or a
            /// null result throws out to Render, which shows NoChart.
            /// </summary>
            public void Query()
            {
                TicketDatabase Db = new TicketDatabase();
                Db.OpenDatabase();
                DataView ResultsData = Db.ChartGenericGetQueryA(Utils.CurrentLogin, 0, 0, "SDS_GRAPH_RAISED_TICKETS_BY_SEVERITY");
                // Stored before the null check, so a null result still replaces any earlier
                // Series1, and the export button then writes nothing.
                HttpContext.Current.Session["Series1"] = ResultsData;
                HttpContext.Current.Session["Series2"] = null;
                if (ResultsData == null)
                {
                    throw new Exception("Results is null");
                }
                Db.CloseDatabase();
            }
        }
        #endregion
        #region Rendering

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                ChartAlgorithm w = new ChartAlgorithm();
                w.Query();

                InitialiseTeechart();
                // A null teeChart is turned into an exception so that the catch below shows
                // NoChart.
                if (teeChart == null)
                {
                    throw new Exception("TeeChart is null");
                }

                // Create series
                tChart1.Series.Add(new Steema.TeeChart.Styles.Bar());
                teeChart.Chart.Panel.Color = System.Drawing.Color.FromArgb(242, 255, 255);
                teeChart.Chart.Panel.Bevel.Width = 0; 
                tChart1.Series[0].DataSource = w.Results;
                tChart1.Series[0].XValues.DataMember = "X";
                tChart1.Series[0].YValues.DataMember = "Y";
                tChart1.Series[0].LabelMember = "LABEL";
                tChart1.Series[0].Marks.Style = MarksStyles.Value;
                // The colours after this line depend on point position: point 0 is green, point 1
                // orange and point 2 red, in the order the query returned the rows.
                tChart1.Axes.Left.Increment = 1;
                ((Steema.TeeChart.Styles.SeriesPoint)(tChart1.Series[0][2])).Color = System.Drawing.Color.Red;
                ((Steema.TeeChart.Styles.SeriesPoint)(tChart1.Series[0][1])).Color = System.Drawing.Color.Orange;
                ((Steema.TeeChart.Styles.SeriesPoint)(tChart1.Series[0][0])).Color = System.Drawing.Color.Green;
                // Values are not drawn on the bars.
                tChart1.Series[0].Marks.Visible = false;
                if (S1Name != "") tChart1.Series[0].Title = S1Name;
                tChart1.Legend.Visible = (ShowLegend == "TRUE");

                // Write out
                MemoryStream ms = new MemoryStream();
                tChart1.Header.Text = "My Raised Tickets by Severity";
                tChart1.Export.Image.PNG.Save(ms);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                ms.Close();
            }
            catch
            {
                // Covers both query failures and chart failures, because Query here does not catch
                // its own exceptions.
                NoChart(output);
            }
        }
        #endregion
    }

    #endregion
}
