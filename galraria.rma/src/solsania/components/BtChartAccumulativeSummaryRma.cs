/*
 * Draws one image chart with two line series: open and closed tickets over a period, filtered by
 * organisation and customer. Render builds a ChartAlgorithmRma from its own Period, StartDate,
 * EndDate, Organisation and Customer. It then calls Query, which runs the same stored query twice
 * with different status lists and stores the two views in session under Series1 and Series2. The
 * ResultsOpen and ResultsClosed properties read those views back, so they only hold current data
 * after Query has run. Render binds each view to a line series and writes PNG bytes straight to
 * the response; if any step throws, it shows NoChart instead.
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
    #region BtChartAccumulativeSummaryRma

    [ToolboxData("<{0}:BtChartAccumulativeSummaryRma runat=server></{0}:BtChartAccumulativeSummaryRma>")]
    [DefaultProperty("Text")]
    public class BtChartAccumulativeSummaryRma : BtChartAccumulativeSummary
    {
        #region ChartAlgorithm definition
        /// <summary>
        /// Copies the parent's filter values when it is constructed, so later changes to the parent
        /// control do not reach a query on an instance that already exists.
        /// </summary>
        public class ChartAlgorithmRma
        {

            private string period;
            private DateTime startDate;
            private DateTime endDate;
			 private string organisation;
            	 private string customer;
            public ChartAlgorithmRma(BtTeeChart parent)
            {
                // The BtTeeChart overload converts Period with ToString, while the overload below
                // takes the parent's Period as it is.
                period = parent.Period.ToString();
                startDate = parent.StartDate;
                endDate = parent.EndDate;
				organisation = parent.Organisation;
            	customer=parent.Customer;
            }

            public ChartAlgorithmRma(BtChartAccumulativeSummaryRma parent)
            {
                period = parent.Period;
                startDate = parent.StartDate;
                endDate = parent.EndDate;
		        organisation = parent.Organisation;
            	customer=parent.Customer;
            }
            
            
            /// <summary>
            /// Returns whatever the last Query in this session stored under Series1, or null if
            /// nothing is stored there.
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
				// Puts '::' on both sides of the string returned for the RMAOPEN category; a
				// returned "A::B" becomes "::A::B::".
				string statusOpen = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "RMAOPEN", "::") + "::";
				string statusClosed = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "RMACLOSED", "::") + "::";

                // Each series gets its own database object, and both are opened before the try, so
                // the finally below runs only after both opens have succeeded.
                TicketDatabase DbOpen = new TicketDatabase();
                DbOpen.OpenDatabase();
                TicketDatabase DbClosed = new TicketDatabase();
                DbClosed.OpenDatabase();
                try
                {
				DataView ResultsDataOpen = DbOpen.ChartAccumulativeSummary(Utils.CurrentLogin, statusOpen, period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS");
				DataView ResultsDataClosed = DbClosed.ChartAccumulativeSummary(Utils.CurrentLogin, statusClosed, period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS");			
	            
				// The views are stored in session before the emptiness checks, so even a view that
				// then fails a check is left for the properties above and for the export button,
				// which reads the same keys.
				HttpContext.Current.Session["Series1"] = ResultsDataOpen;
                HttpContext.Current.Session["Series2"] = ResultsDataClosed;

                // An empty result for either series fails the whole chart.
                if (ResultsDataOpen == null || ResultsDataOpen.Count == 0)
                {
                    // This exception leaves Query once the finally has closed both databases;
                    // Render catches it and shows NoChart.
                    throw new Exception("Open Results is null");
                }
                if (ResultsDataClosed == null || ResultsDataClosed.Count == 0)
                {
                    throw new Exception("Closed Results is null");
                }
                }
                finally
                {
                    DbOpen.CloseDatabase();
                    DbClosed.CloseDatabase();
                }
            }
        }
        #endregion
        #region Rendering

        /// <summary>
        /// Writes the chart as PNG bytes to the HTTP response output stream rather than to output;
        /// output is used only by NoChart when a step throws.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // Get Data
                ChartAlgorithmRma w = new ChartAlgorithmRma(this);
                w.Query();          // gets results. results sets held in Session["Series1"] and ["Series2"]

                // Runs only after Query has succeeded, so a failed or empty query never reaches
                // chart setup.
                InitialiseTeechart();
                if (teeChart == null)
                {
                    throw new Exception("TeeChart is null");
                }

                // Create series
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line());
                teeChart.Chart.Panel.Color = System.Drawing.Color.FromArgb(242, 255,255);
                teeChart.Chart.Panel.Bevel.Width = 0; 
                // Series 0 takes the open view and series 1 the closed view; both views need
                // columns named X, Y and LABEL, because those names are bound below for each
                // series.
                tChart1.Series[0].DataSource = w.ResultsOpen;
                tChart1.Series[0].XValues.DataMember = "X";
                tChart1.Series[0].YValues.DataMember = "Y";
                tChart1.Series[0].LabelMember = "LABEL";
                tChart1.Series[0].Marks.Style = MarksStyles.Value;
                tChart1.Axes.Left.Increment = 1;
                tChart1.Series[0].Marks.Visible = true;
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line());
                teeChart.Chart.Panel.Color = System.Drawing.Color.FromArgb(242, 255,255); 
                teeChart.Chart.Panel.Bevel.Width = 0; 
                tChart1.Series[1].DataSource = w.ResultsClosed;
                tChart1.Series[1].XValues.DataMember = "X";
                tChart1.Series[1].YValues.DataMember = "Y";
                tChart1.Series[1].LabelMember = "LABEL";
                tChart1.Series[1].Marks.Style = MarksStyles.Value;
                tChart1.Axes.Left.Increment = 1;
                tChart1.Series[1].Marks.Visible = true;
                // An empty S1Name or S2Name keeps that series' default title.
                if (S1Name != "") tChart1.Series[0].Title = S1Name;
                if (S2Name != "") tChart1.Series[1].Title = S2Name;
                // The legend shows only when ShowLegend is exactly "TRUE" in upper case; "true" or
                // "True" hide it.
                tChart1.Legend.Visible = (ShowLegend == "TRUE");

                // Write out
                MemoryStream ms = new MemoryStream();
                tChart1.Header.Text = "Open verses Closed tickets";
                // The header text is set but hidden, so it does not appear in the exported image.
                tChart1.Header.Visible = false;
                // The PNG is rendered into memory first, so its full length is known when the
                // bytes are written to the response.
                tChart1.Export.Image.PNG.Save(ms);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                ms.Close();
            }
            catch (Exception)
            {
                // Catches any exception from the query, chart setup or writing, including the
                // empty-result exceptions that Query throws.
                NoChart(output);
            }
        }
        #endregion
    }
  
    #endregion

}
