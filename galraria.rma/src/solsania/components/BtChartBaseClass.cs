namespace solsania.components
{
    using System;
    using System.ComponentModel;
    using System.Web.UI.WebControls;
    using System.Web.UI;
    using System.Globalization;
    using System.IO;
    using System.Web;
    using System.Data.SqlClient;
    using System.Reflection;
    using CalsaVia;
    using galraria.rma;

    using Steema.TeeChart;

    /// <summary>
    /// Provides a base class for implementing Charts.
    /// </summary>
    [DefaultProperty("Text"), 
    ToolboxData("<{0}:BtChartBaseClass runat=server></{0}:BtChartBaseClass>")]
    public 
    class BtChartBaseClass : WebControl
    {
        private string _arg1 = "";
        private string _arg2 = "";
        private string _arg3 = "";
        private string _arg4 = "";

        private string _states       = "";
        private string _callId       = "";
        private string _clientList   = "";
        private string _siteList     = "";
        private string _client       = "0";
        private string _site         = "0";
        private string _xAxisName    = "";
        private string _yAxisName    = "";
        private string _series1Name  = "";
        private string _series2Name  = "";
        private string _showLegend  = "";
        private string _showMarks    = "";        
        
        DateTime _start;
        DateTime _end;

        protected Steema.TeeChart.Web.WebChart teeChart ;
        protected Steema.TeeChart.Chart        tChart1  ;

        /// <summary>
        ///   Write out blank image
        /// </summary>
        public void NoChart(HtmlTextWriter output)
        {
            // This writes to this page's own response, not to any remote site.
            HttpResponse callersResponse;                               // not actual the response from the remote site, client only
            
            callersResponse = HttpContext.Current.Response ;
            callersResponse.ContentType = "image/gif";

            Assembly assem = typeof(BtChartBaseClass).Assembly;
            Stream dataStream = assem.GetManifestResourceStream("galraria.rma.SolsaNiaClasses.ChartsAndReports.noDataForChart200x20.gif");

            // The response is ended inside the using block, so nothing written after NoChart
            // reaches the client.
            using (dataStream)
            {
                // The whole resource is assumed to arrive in one Read call; the byte count
                // returned is not checked.
                byte[] buf = new Byte[Convert.ToInt32(dataStream.Length)];
                dataStream.Read(buf, 0, buf.Length);
                callersResponse.OutputStream.Write(buf, 0, buf.Length);
                callersResponse.End();
            }
        }

        /// <summary>
        /// The title of the first series; single quotes are removed.
        /// </summary>
        public
        string S1Name 
        {
            get { return _series1Name ; }
            // Single quotes are removed. A null value throws.
            set { _series1Name = value.Replace("'" ,"") ; }
        }


        /// <summary>
        /// The title of the second series; single quotes are removed.
        /// </summary>
        public
        string S2Name 
        {
            get { return _series2Name ; }
            set { _series2Name = value.Replace("'" ,"") ; }
        }

        /// <summary>
        /// Whether or not to show the legend ("TRUE" to show).
        /// </summary>
        public
        string ShowLegend
        {
            // The value is upper-cased on read, so "true" or "True" in markup also compare equal
            // to "TRUE".
            get { return _showLegend.ToUpper() ; }
            set { _showLegend = value ; }
        }

        /// <summary>
        /// Whether or not to show marks. User can override.
        /// </summary>
        public 
        string ShowMarks
        {
            get { return _showMarks.ToUpper() ; }
            set { _showMarks = value; }
        }

        /// <summary>
        /// The name of the X axis.
        /// </summary>
        public
        string XAxisName 
        {
            get { return _xAxisName ; }
            set { _xAxisName = value ; }
        }

        /// <summary>
        /// The name of the Y axis.
        /// </summary>
        public
        string YAxisName 
        {
            get { return _yAxisName ; }
            set { _yAxisName = value ; }
        }


        /// <summary>
        /// Space separated list of states to display e.g. "CURRENT OPEN CLOSED"
        /// </summary>
        public
        string ShowStates 
        {
            get { return _states ; }
            set { _states  = value ; }
        }

        /// <summary>
        /// The list of clients to chart.
        /// </summary>
        public 
        string ClientList 
        {
            get { return _clientList ; }
            set { _clientList = value ; }
        }

        /// <summary>
        /// The list of sites to chart.
        /// </summary>
        public 
        string SiteList 
        {
            get { return _siteList ; }
            set { _siteList = value ; }
        }

        
        /// <summary>
        /// A user defined chart argument, read from the Arg1 query string parameter.
        /// </summary>
        public
        string Arg1
        {
            get { return _arg1 ; }
            set { _arg1  = value ; }
        }

        /// <summary>
        /// A user defined chart argument, read from the Arg2 query string parameter.
        /// </summary>
        public
        string Arg2
        {
            get { return _arg2 ; }
            set { _arg2  = value ; }
        }
        
        /// <summary>
        /// A user defined chart argument, read from the Arg3 query string parameter.
        /// </summary>
        public
        string Arg3
        {
            get { return _arg3 ; }
            set { _arg3  = value ; }
        }

        /// <summary>
        /// A user defined chart argument, read from the Arg4 query string parameter.
        /// </summary>
        public 
        string Arg4
        {
            get { return _arg4 ; }
            set { _arg4  = value; }
        }

        /// <summary>
        /// The period of the chart, from the query string; defaults to MONTH.
        /// </summary>
        public 
        string Period
        {
            get 
            {
                // This is read from the query string on every access, and the setter never affects
                // the getter; it writes _client.
                string per = (HttpContext.Current.Request.QueryString["Period"] != null ? HttpContext.Current.Request.QueryString["Period"].ToString() : "MONTH" );
                return per ;
            }
            set { _client = value  ; }
        }

        /// <summary>
        /// The client to return data for - organisations. or 'ALL' for all.
        /// </summary>        
        public 
        string Organisation
        {
            get 
            {
                // The setter writes _client, and the getter ignores it; the query string value, or
                // "ALL", is always returned.
                string orgs = (HttpContext.Current.Request.QueryString["Organisation"] != null ? HttpContext.Current.Request.QueryString["Organisation"].ToString() : "ALL" );
                return orgs ;
            }
            set { _client = value  ; }
        }

        /// <summary>
        /// The call# to return data for.
        /// </summary>        
        public 
        int CallId
        {
            get 
            {
                // A missing or non-numeric CallId yields 0. The setter's value is never read back.
                string id = (HttpContext.Current.Request.QueryString["CallId"] != null ? HttpContext.Current.Request.QueryString["CallId"].ToString() : "0" );
                if ( !Utils.IsNumeric(id) )
                {
                    return 0 ;
                }
                return Convert.ToInt32(id) ;
            }
            set { _callId = value.ToString()  ; }
        }

        /// <summary>
        /// The customer ticket# to return data for.
        /// </summary>        
        public 
        string Customer
        {
            get 
            {
                string ticketFilter = (HttpContext.Current.Request.QueryString["Customer"] != null ? HttpContext.Current.Request.QueryString["Customer"].ToString() : "ALL" );
                return ticketFilter ;
            }
            set { _site = value  ; }
        }

        /// <summary>
        /// The start date of the chart
        /// </summary>
        public 
        DateTime StartDate
        {
            get 
            {
                if(HttpContext.Current.Request.QueryString["Start"] != null )
                {
                    string date =(HttpContext.Current.Request.QueryString["Start"].ToString()) ;
                    // The date is parsed with US culture, so "03/04/2020" is 4 March. A malformed
                    // value throws FormatException.
                    _start = DateTime.Parse(date, new CultureInfo("en-US"), DateTimeStyles.NoCurrentDateDefault);
                    return _start ;
                }
                // With no Start parameter, the start is three months before now, recomputed on
                // every read.
                return DateTime.Now.AddMonths(-3);                
            }
            set {_start = value;}
        }

        /// <summary>
        /// The end date of the chart.
        /// </summary>
        public 
        DateTime EndDate
        {
            get 
            {
                if(HttpContext.Current.Request.QueryString["End"] != null )
                {
                    string date =(HttpContext.Current.Request.QueryString["End"].ToString()) ;
                    _end = DateTime.Parse(date, new CultureInfo("en-US"), DateTimeStyles.NoCurrentDateDefault);
                    return _end ;
                }
                // With no End parameter, the end is the current time, so successive reads differ
                // slightly.
                return DateTime.Now;                
            }
            set {_end = value;}
        }

        /// <summary>
        /// Utility method to format a date - hh:mm.
        /// </summary>
        /// <param name="Minutes">the minutes to format</param>
        /// <returns>String in hh:mm</returns>
        protected
        string FormatHHMM( int Minutes)
        {
            // Zero gives "0" rather than "0 Mins". Negative values keep a "-" prefix on the
            // formatted magnitude.
            if ( Minutes == 0 )
            {
                return "0" ;
            }
            string  prefix  = "";
            if ( Minutes < 0 )
            {
                prefix = "-" ;
                Minutes = Math.Abs(Minutes) ; 
            }
            // For example, 125 minutes gives hours 2 and mins 5, so "2h 5m". 59 gives "59 Mins",
            // and 1 gives "1 Min".
            double hours = Math.Floor(Minutes/(double)60) ;   
            int    mins  = Minutes % 60 ;
            if ( hours == 0 && mins == 0 )
            {
                return "-" ;
            }
            if ( hours > 0 )
            {
                return prefix + hours + "h " + mins + "m" ;
            }
            if ( mins == 1 )
            {
                return prefix + mins + " Min" ;
            }
            return prefix + mins + " Mins" ;
        }


        /// <summary>
        /// Provides a utility to determine if the query string constains a further sub-argument. E.g. an argument 
        /// DAYS in week,Importance=HIGH,REPORT=COUNT,OPTIONS=SHORT,SITE=225 when OPTIONS is queried for returns true.
        /// This usually indicates that some very special customisation exists to improve the representation of the data for the site.
        /// </summary>
        /// <param name="option">a string of characters to search for within the OPTIONS query string</param>
        /// <returns>true if it exists, false otherwise</returns>
        protected 
        bool HasOption(string option)
        {
            if ( HttpContext.Current.Request["OPTIONS"] == null )
            {
                return false ;
            }
            string options = HttpContext.Current.Request["OPTIONS"].ToString() ;
            // This reads Request, which covers form, cookie and server values as well as the query
            // string.
            return Utils.Contains(option, options) ;
        }

        /// <summary>
        /// Reads Arg1 to Arg4 from the query string.
        /// </summary>
        /// <param name="e"></param>
        protected 
        override
        void OnLoad(EventArgs e) 
        {
            base.OnLoad(e);                        
            // Arguments absent from the query string keep whatever value was set in markup.
            if (HttpContext.Current.Request.QueryString["Arg1"] != null) 
            {
                Arg1  = HttpContext.Current.Request.QueryString["Arg1"].ToString();
            }
            if (HttpContext.Current.Request.QueryString["Arg2"] != null)
            {
                Arg2  = HttpContext.Current.Request.QueryString["Arg2"].ToString();
            }
            if (HttpContext.Current.Request.QueryString["Arg3"] != null)
            {
                Arg3  = HttpContext.Current.Request.QueryString["Arg3"].ToString();
            }
            if (HttpContext.Current.Request.QueryString["Arg4"] != null)
            {
                Arg4  = HttpContext.Current.Request.QueryString["Arg4"].ToString();
            }
        }


        /// <summary>
        /// Assistance method to perform common Teechart initialisation.
        /// </summary>
        protected
        void InitialiseTeechart()
        {
            try
            {
                teeChart = new Steema.TeeChart.Web.WebChart();
                if ( teeChart == null ) 
                { 
                    throw new Exception("TeeChart is null [a]") ; 
                }
                
                tChart1  = teeChart.Chart;
                if ( tChart1 == null ) 
                { 
                    throw new Exception("TChart is null [b]") ; 
                }

                // A size is copied to the chart only when it is positive; otherwise TeeChart's
                // default size applies.
                if ( Width.Value > 0 )
                {
                    tChart1.Width  = (int)Width.Value;
                }
                if ( Height.Value > 0 )
                {
                    tChart1.Height = (int)Height.Value;
                }

                tChart1.Panel.Color               = System.Drawing.Color.FromArgb(242, 255, 255);                    
                tChart1.Panel.Bevel.Width         = 0;
                teeChart.Chart.Panel.MarginBottom = 1;
                teeChart.Chart.Panel.MarginTop    = 1;
                teeChart.Chart.Panel.MarginLeft   = 1;
                teeChart.Chart.Panel.MarginRight  = 1;
                
                teeChart.Chart.Aspect.View3D = true;
                teeChart.Chart.Aspect.Chart3DPercent =  10;
                teeChart.Chart.Aspect.SmoothingMode  = System.Drawing.Drawing2D.SmoothingMode.Default;
            }
            catch(Exception) 
            {
                throw ;
            }

        }
    }
}
