/*
 * Draws the same open-against-closed PNG chart as its base control, but counts tickets whose
 * status is in the FROPEN or FRCLOSED category. Render builds a ChartAlgorithmFr from the control
 * and runs Query. It then binds the two DataViews held in the session to line series 0 and 1 and
 * writes the image to the response. ChartAlgorithmFr uses the same Series1 and Series2 session
 * keys as the base ChartAlgorithm, so whichever chart queries last in a session owns them. Unlike
 * the base algorithm, its Query lets errors and empty results escape, and Render's catch turns
 * them into the no-data image.
 */
namespace solsania.components
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Drawing;
    using System.IO;
    using CalsaVia;
    using galraria.rma;

    /// <summary>
    /// Provides a chart of how many tickets are open or not open - over time by day - using the separate FROPEN and FRCLOSED ticket status categories.
    /// </summary>
    [DefaultProperty("Text"), 
    ToolboxData("<{0}:BtChartAccumulativeSummaryFr runat=server></{0}:BtChartAccumulativeSummaryFr>")]
    public 
    class BtChartAccumulativeSummaryFr : BtChartAccumulativeSummary
    {
        /// <summary>Renders content to the specified HTML writer. </summary>
        protected
        override 
        void Render(HtmlTextWriter output) 
        {
            // Any exception from Query, including one for an empty result set, reaches the catch
            // below, so a range with no tickets shows the no-data image instead of a chart.
            try 
            {
                // Passing this selects the constructor overload that takes
                // BtChartAccumulativeSummary, which copies the query-string filters once.
                ChartAlgorithmFr theAlgorithm = new ChartAlgorithmFr(this) ;
                theAlgorithm.Query();

                // The chart is only initialised after Query returns normally, so no chart object
                // is created when the query fails or finds no rows.
                InitialiseTeechart();

                if ( teeChart == null ) 
                { 
                    throw new Exception("TeeChart is null") ; 
                }

                // Open tickets
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line() );
                tChart1.Panel.Color               = System.Drawing.Color.FromArgb(242, 255, 255);                    
                tChart1.Panel.Bevel.Width         = 0;
                // Read straight from the session that Query has just filled; this is series 0
                // because it was added first.
                tChart1.Series[0].DataSource         =  theAlgorithm.ResultsOpen ;
                tChart1.Series[0].XValues.DataMember = "X";
                tChart1.Series[0].YValues.DataMember = "Y";
                tChart1.Series[0].LabelMember        = "LABEL";            
                tChart1.Series[0].Marks.Style        = Steema.TeeChart.Styles.MarksStyles.Value ;     
                tChart1.Axes.Left.Increment          = 1 ;
                tChart1.Series[0].Marks.Visible      = true ;

                // Closed tickets
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line() );
                tChart1.Panel.Color               = System.Drawing.Color.FromArgb(242, 255, 255);                    
                tChart1.Panel.Bevel.Width         = 0;
                // Index 1 is the second series added and takes the rows for the closed statuses.
                tChart1.Series[1].DataSource      = theAlgorithm.ResultsClosed ;
                tChart1.Series[1].XValues.DataMember = "X";
                tChart1.Series[1].YValues.DataMember = "Y";
                tChart1.Series[1].LabelMember        = "LABEL";            
                tChart1.Series[1].Marks.Style        = Steema.TeeChart.Styles.MarksStyles.Value ;     
                tChart1.Axes.Left.Increment          = 1 ;
                tChart1.Series[1].Marks.Visible      = true ;

                // Allow the user to override the series names
                if ( S1Name != "" )
                {
                    // The S1Name setter strips single quotes; if S1Name is empty, the default
                    // series title stays.
                    tChart1.Series[0].Title   = S1Name ;
                }
                if ( S2Name != "" )
                {
                    tChart1.Series[1].Title   = S2Name ;
                }
                // The ShowLegend getter upper-cases the value, so any casing of true shows the
                // legend.
                tChart1.Legend.Visible = ( ShowLegend == "TRUE" ) ;
                
                MemoryStream s = new MemoryStream();
                tChart1.Header.Text    = "Open verses Closed tickets" ;
                tChart1.Header.Visible = false ;
                // The image is built in memory and its bytes go to the response output stream, not
                // to the HtmlTextWriter.
                tChart1.Export.Image.PNG.Save(s);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(s.ToArray(), 0, (int)s.Length);

                s.Close();
            }
            catch(Exception) 
            {
                // NoChart writes the embedded no-data GIF as the response and ends it.
                NoChart(output);
            }
        }

        /// <summary>
        /// Assistance class to provide algorithm behaviour for charts etc.
        /// </summary>
        public 
        class ChartAlgorithmFr
        {
            private string    period ;
            private DateTime  startDate ;
            private DateTime  endDate ;
            private string    organisation ;
            private string    customer ;        
            

            /// <summary>
            /// Snapshot of the filters for a BtTeeChart parent, whose Period is stored through
            /// ToString().
            /// </summary>
            public ChartAlgorithmFr(BtTeeChart parent)
            {
                period       = parent.Period.ToString() ;
                startDate    = parent.StartDate ;
                endDate      = parent.EndDate ;
                organisation = parent.Organisation ;
                customer     = parent.Customer;
            }

            /// <summary>
            /// Snapshot of the filters from the parent's query-string getters. Absent values become
            /// MONTH, ALL, ALL, three months before now, and now.
            /// </summary>
            public ChartAlgorithmFr(BtChartAccumulativeSummary parent)
            {
                period       = parent.Period ;
                startDate    = parent.StartDate ;
                endDate      = parent.EndDate ;
                organisation = parent.Organisation ;
                customer     = parent.Customer;
            }
            
            /// <summary>
            /// By default the open tickets are returned as Series 1
            /// </summary>
            public DataView ResultsOpen
            {
                // Returns whatever the last Query in this session stored, which can be the base
                // chart's data because both use the same key.
                get{ return (DataView)HttpContext.Current.Session["Series1"] ; }
            }
            
            /// <summary>
            /// By default the closed tickets are returned as Series 2
            /// </summary>
            public DataView ResultsClosed
            {
                get{ return (DataView)HttpContext.Current.Session["Series2"] ; }
            }

            /// <summary>
            /// Performs the query of the database and returns the data in DataView form.
            /// </summary>
            public
            void Query() 
            {                
                // Each list here holds a single category. For example, if FROPEN yields A::B, the
                // list is ::A::B::, and an empty category gives ::::.
                string listOfOpenStatuses   = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "FROPEN", "::") + "::" ;
                string listOfClosedStatuses = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "FRCLOSED", "::") + "::" ;

                // One TicketDatabase per status list; the finally block below closes both once the
                // queries finish, whether they return or throw.
                TicketDatabase   theDatabase     = new TicketDatabase();
                theDatabase.OpenDatabase() ;

                TicketDatabase   theDatabase2     = new TicketDatabase();
                theDatabase2.OpenDatabase() ;
                try
                {
                // Both calls use the same stored procedure and filters and differ only in the
                // status list passed.
                DataView results     = theDatabase.ChartAccumulativeSummary(Utils.CurrentLogin, listOfOpenStatuses,   period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS" );
                DataView results2    = theDatabase2.ChartAccumulativeSummary(Utils.CurrentLogin, listOfClosedStatuses, period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS" );

                // Stored before the checks, so the session holds this query's results even when an
                // empty set makes Query throw.
                HttpContext.Current.Session["Series1"] = results ;
                HttpContext.Current.Session["Series2"] = results2 ;

                // Unlike the base algorithm, empty results also throw here, and nothing catches
                // them inside Query.
                if ( results == null  || results.Count == 0 ) 
                { 
                    // A Count of 0 means no rows for the range and filters; the same message is
                    // used for both the null case and the empty case.
                    throw new Exception("Open Results is null") ; 
                }

                if ( results2 == null || results2.Count == 0 ) 
                { 
                    throw new Exception("Closed Results is null") ; 
                }
                }
                finally
                {
                    theDatabase.CloseDatabase() ;
                    theDatabase2.CloseDatabase() ;
                }
            }
        }
    }
}
