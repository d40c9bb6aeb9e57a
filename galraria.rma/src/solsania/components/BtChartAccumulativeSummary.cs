/*
 * Draws a two-line PNG chart of how many tickets have a status in the open categories and how many
 * have a status in the closed categories, over the date range and filters read from the query
 * string. Render builds a ChartAlgorithm from the control. Its constructor takes a snapshot of
 * period, dates, organisation and customer, and its Query runs one ChartAccumulativeSummary call
 * per status list and stores both DataViews in the session under Series1 and Series2. ResultsOpen
 * and ResultsClosed read them back from the session, so Query must run before they are used. The
 * image goes straight to the HTTP response, and any failure in Render sends the no-data image
 * through NoChart instead.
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
    /// Provides a chart of how many tickets are open or not open - over time by day.
    /// </summary>
    [DefaultProperty("Text"), 
    ToolboxData("<{0}:BtChartAccumulativeSummary runat=server></{0}:BtChartAccumulativeSummary>")]
    public 
    class BtChartAccumulativeSummary : BtChartBaseClass
    {
        /// <summary>Renders content to the specified HTML writer. </summary>
        protected
        override 
        void Render(HtmlTextWriter output) 
        {
            // Every failure below goes to the catch and is answered with the no-data image. This
            // includes a Start or End date that DateTime.Parse rejects while the algorithm is
            // being built.
            try 
            {
                ChartAlgorithm theAlgorithm = new ChartAlgorithm(this) ;
                // Query must run before these reads, because the two properties only return what
                // it stored in the session. After a failed query they return null, since Query
                // clears both keys before it queries.
                theAlgorithm.Query();
                DataView theOpen    = theAlgorithm.ResultsOpen ;
                DataView theClosed  = theAlgorithm.ResultsClosed ;

                // Creates teeChart and tChart1 and applies the control's Width and Height when
                // positive; everything after this works on tChart1.
                InitialiseTeechart();

                if ( teeChart == null ) 
                { 
                    throw new Exception("TeeChart is null") ; 
                }

                // Open tickets
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line() );
                tChart1.Panel.Color               = System.Drawing.Color.FromArgb(242, 255, 255);                    
                tChart1.Panel.Bevel.Width         = 0;
                // The series just added is index 0, so the order of the two Add calls decides
                // which series shows open tickets and which shows closed ones.
                tChart1.Series[0].DataSource      = theOpen ;
                // X, Y and LABEL are column names that the DataView from ChartAccumulativeSummary
                // must contain; LABEL supplies each point's label.
                tChart1.Series[0].XValues.DataMember = "X";
                tChart1.Series[0].YValues.DataMember = "Y";
                tChart1.Series[0].LabelMember        = "LABEL";            
                tChart1.Series[0].Marks.Style        = Steema.TeeChart.Styles.MarksStyles.Value ;     
                // An increment of 1 makes the left axis step in single tickets.
                tChart1.Axes.Left.Increment          = 1 ;
                tChart1.Series[0].Marks.Visible      = true ;

                // Closed tickets
                tChart1.Series.Add(new Steema.TeeChart.Styles.Line() );
                tChart1.Panel.Color               = System.Drawing.Color.FromArgb(242, 255, 255);                    
                tChart1.Panel.Bevel.Width         = 0;
                // The second Add gives index 1, which takes the closed-status rows.
                tChart1.Series[1].DataSource      = theClosed ;
                tChart1.Series[1].XValues.DataMember = "X";
                tChart1.Series[1].YValues.DataMember = "Y";
                tChart1.Series[1].LabelMember        = "LABEL";            
                tChart1.Series[1].Marks.Style        = Steema.TeeChart.Styles.MarksStyles.Value ;     
                tChart1.Axes.Left.Increment          = 1 ;
                tChart1.Series[1].Marks.Visible      = true ;

                // Allow the user to override the series names
                if ( S1Name != "" )
                {
                    // The S1Name setter strips single quotes; if S1Name is left empty, the series
                    // keeps its default title.
                    tChart1.Series[0].Title   = S1Name ;
                }
                if ( S2Name != "" )
                {
                    tChart1.Series[1].Title   = S2Name ;
                }
                // ShowLegend upper-cases its value, so true, True or TRUE all show the legend;
                // anything else, including empty, hides it.
                tChart1.Legend.Visible = ( ShowLegend == "TRUE" ) ;
                
                MemoryStream s = new MemoryStream();
                tChart1.Header.Text         = "Open verses Closed tickets" ;
                tChart1.Header.Visible      = false ;
                // The PNG is rendered into memory and its bytes are written to the response output
                // stream, not to the HtmlTextWriter, so the response body is the image itself.
                tChart1.Export.Image.PNG.Save(s);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(s.ToArray(), 0, (int)s.Length);

                s.Close();
            }
            catch(Exception) 
            {
                NoChart(output);
            }
        }

        /// <summary>
        /// Class provides a central way to perform the database/sort/query logic
        /// </summary>
        public 
        class ChartAlgorithm
        {
            private string    period ;
            private DateTime  startDate ;
            private DateTime  endDate ;
            private string    organisation ;
            private string    customer ;        

            /// <summary>
            /// Copies the filters once from the parent's getters. When the query string lacks them,
            /// they become MONTH, ALL, ALL, three months before now, and now.
            /// </summary>
            public ChartAlgorithm(BtChartBaseClass parent)
            {
                period       = parent.Period ;
                startDate    = parent.StartDate ;
                endDate      = parent.EndDate ;
                organisation = parent.Organisation ;
                customer     = parent.Customer;
            }

            /// <summary>
            /// The same snapshot for a BtTeeChart parent, whose Period is stored through
            /// ToString().
            /// </summary>
            public ChartAlgorithm(BtTeeChart parent)
            {
                period       = parent.Period.ToString() ;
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
                // The value is cast back from the session and is null if Query has not stored a
                // result or its query failed.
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
                // Joins the status codes of the OPEN and RMAOPEN categories into one list wrapped
                // in :: delimiters. For example, if OPEN yields A::B and RMAOPEN yields C, the
                // list is ::A::B::C::.
                string listOfOpenStatuses   = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "OPEN", "::") + "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "RMAOPEN", "::") + "::" ;
                string listOfClosedStatuses = "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "CLOSED", "::") + "::" + BtDropDownGeneric.ItemsInCategory("TicketStatus.xml", "RMACLOSED", "::") + "::" ;

                TicketDatabase   theDatabase     = null;
                TicketDatabase   theDatabase2    = null;
                try 
                {
                    // Clearing first means a failed query leaves null in the session rather than
                    // the series from an earlier request.
                    HttpContext.Current.Session["Series1"] = null ;
                    HttpContext.Current.Session["Series2"] = null ;

                    // Each status list gets its own TicketDatabase instance. Both start as null so
                    // that the finally block closes only the ones that were created.
                    theDatabase     = new TicketDatabase();
                    theDatabase.OpenDatabase() ;

                    theDatabase2     = new TicketDatabase();
                    theDatabase2.OpenDatabase() ;

                    DataView results = theDatabase.ChartAccumulativeSummary(Utils.CurrentLogin, listOfOpenStatuses, period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS" );
                    DataView results2 = theDatabase2.ChartAccumulativeSummary(Utils.CurrentLogin, listOfClosedStatuses, period, startDate, endDate, organisation, customer, "SDS_CHART_ACCUMULATIVE_STATS" );

                    // Stored before the null checks, so the session holds this query's outcome
                    // even when a check then throws.
                    HttpContext.Current.Session["Series1"] = results ;
                    HttpContext.Current.Session["Series2"] = results2 ;

                    if ( results == null ) 
                    { 
                        // Exceptions in this block are swallowed. The chart goes on to render
                        // with whatever is in the session.
                        throw new Exception("Open Results is null") ; 
                    }

                    if ( results2 == null ) 
                    { 
                        throw new Exception("Closed Results is null") ; 
                    }

                }
                catch(Exception) 
                {
                } 
                finally
                {
                    if ( theDatabase != null ) { theDatabase.CloseDatabase() ; }
                    if ( theDatabase2 != null ) { theDatabase2.CloseDatabase() ; }
                }
            }
        }
    }
}
