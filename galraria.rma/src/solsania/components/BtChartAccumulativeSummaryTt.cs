/*
 * Draws one PNG line chart comparing open and closed tickets over a period, for an organisation
 * and a customer. Render creates a ChartAlgorithmTt from this control's filter properties and
 * calls Query, which fills session keys Series1 and Series2 with views from the same stored query
 * run twice with two status lists. Render then binds those session views to two line series
 * through the ResultsOpen and ResultsClosed properties. It writes the image to the response, or
 * shows NoChart if anything throws. It differs from the Rma chart only in the OPEN and CLOSED
 * status categories, its base class and the panel styling it leaves alone.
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
	#region BtChartAccumulativeSummaryTt

    [ToolboxData("<{0}:BtChartAccumulativeSummaryTt runat=server></{0}:BtChartAccumulativeSummaryTt>")]
    [DefaultProperty("Text")]
    public class BtChartAccumulativeSummaryTt : BtChartBaseClass
    {
        #region ChartAlgorithm definition
        /// <summary>
        /// Keeps its own copies of the parent's filter values, taken when it is constructed.
        /// </summary>
        public class ChartAlgorithmTt
        {
            private string period;
            private DateTime startDate;
            private DateTime endDate;
            private string customer;
            private string organisation;

            public ChartAlgorithmTt(BtChartBaseClass parent)
            {
                period = parent.Period;
                startDate = parent.StartDate;
                endDate = parent.EndDate;
                organisation = parent.Organisation;
                customer = parent.Customer;
            }

            /// <summary>
            /// This overload converts the parent's Period with ToString, while the BtChartBaseClass
            /// overload above copies it directly.
            /// </summary>
            public ChartAlgorithmTt(BtTeeChart parent)
            {
                period = parent.Period.ToString();
                startDate = parent.StartDate;
                endDate = parent.EndDate;
                organisation = parent.Organisation;
	            customer=parent.Customer;
            }

            /// <summary>
            /// Only reflects the last Query in the current session; it returns null if nothing has
            /// been stored under Series1.
            /// </summary>
            public DataView ResultsOpen
            {
                get
                {
                    return ((DataView)(HttpContext.Current.Session["Series1"]));
                }
            }
            public DataView ResultsClosed
            {
                get
                {
                    return ((DataView)(HttpContext.Current.Session["Series2"]));
                }
            }
           
            public void Query()
            {
				// Wraps the OPEN category string in '::' on both sides, so a returned "A::B"
				// becomes "::A::B::"; the closed list is built the same way from CLOSED.
				string statusOpen = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "OPEN", "::") + "::";
				string statusClosed = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "CLOSED", "::") + "::";

                // Both databases are opened before the try, so the finally only closes connections
                // whose opens succeeded.
                TicketDatabase DbOpen = new TicketDatabase();
                DbOpen.OpenDatabase();
                TicketDatabase DbClosed = new TicketDatabase();
                DbClosed.OpenDatabase();
                try
                {
				// Both calls pass identical filters and the same stored procedure name; only the
				// status list differs between the open and closed series.
				DataView ResultsDataOpen = DbOpen.ChartAccumulativeSummary(Utils.CurrentLogin, statusOpen,period,startDate,endDate,organisation,customer,"SDS_CHART_ACCUMULATIVE_STATS");
				DataView ResultsDataClosed = DbClosed.ChartAccumulativeSummary(Utils.CurrentLogin, statusClosed, period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS");
	            
				// Stored before the checks below, so an empty or null view still replaces any
				// earlier session data and is what the export button sees.
				HttpContext.Current.Session["Series1"] = ResultsDataOpen;
                HttpContext.Current.Session["Series2"] = ResultsDataClosed;

                // An empty result for either series ends Query with an exception, and Render turns
                // that into NoChart.
                if (ResultsDataOpen == null || ResultsDataOpen.Count == 0)
                {
                    throw new Exception("Open Results is null");
                }
                if (ResultsDataClosed == null || ResultsDataClosed.Count == 0)
                {
                    throw new Exception("Closed Results is null");
                }
                }
                finally
                {
                    // Both connections are closed whether or not the views have rows.
                    DbOpen.CloseDatabase();
                    DbClosed.CloseDatabase();
                }
            }
        }
        #endregion
        #region Rendering

        /// <summary>
        /// Draws nothing into output on success: the PNG goes directly to the response stream, and
        /// output is only passed to NoChart on failure.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // Get Data
                ChartAlgorithmTt w = new ChartAlgorithmTt(this);
                w.Query();          // gets results. results sets held in Session["Series1"] and ["Series2"]

                // Chart setup starts only after Query has succeeded.
                InitialiseTeechart();
                if (teeChart == null)
                {
                    throw new Exception("TeeChart is null [c]");
                }

                // Create series
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line());
                // ResultsOpen is read from session, so it is the view Query just stored; series 1
                // takes ResultsClosed the same way.
                tChart1.Series[0].DataSource = w.ResultsOpen;
                tChart1.Series[0].XValues.DataMember = "X";
                tChart1.Series[0].YValues.DataMember = "Y";
                tChart1.Series[0].LabelMember = "LABEL";
                tChart1.Series[0].Marks.Style = MarksStyles.Value;
                tChart1.Series[0].Marks.Visible = true;
                tChart1.Axes.Left.Increment = 1;
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line());
                tChart1.Series[1].DataSource = w.ResultsClosed;
                tChart1.Series[1].XValues.DataMember = "X";
                tChart1.Series[1].YValues.DataMember = "Y";
                tChart1.Series[1].LabelMember = "LABEL";
                tChart1.Series[1].Marks.Style = MarksStyles.Value;
                tChart1.Series[1].Marks.Visible = true;
                tChart1.Axes.Left.Increment = 1;
                // A series keeps its default title when its name property is empty.
                if (S1Name != "") tChart1.Series[0].Title = S1Name;
                if (S2Name != "") tChart1.Series[1].Title = S2Name;
                // The legend is shown only for the exact upper-case string "TRUE".
                tChart1.Legend.Visible = (ShowLegend == "TRUE");

                // Write out
                MemoryStream ms = new MemoryStream();
                tChart1.Header.Text = "Open verses Closed tickets";
                // The header text is assigned but not drawn, because the header is hidden before
                // export.
                tChart1.Header.Visible = false;
                // Renders into memory so that ms.Length gives the exact byte count written to the
                // response.
                tChart1.Export.Image.PNG.Save(ms);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                ms.Close();
            }
            catch (Exception)
            {
                // Any failure, whether from the query, a null chart or writing the image, shows
                // NoChart instead of an image.
                NoChart(output);
            }
        }
        #endregion
    }
  
    #endregion
}
