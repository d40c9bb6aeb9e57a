using System;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using CalsaVia;
using CalsaVia.Common;
using CalsaVia.graphs;
using Utils = galraria.rma.Utils;


namespace solsania.components
{
    /// <summary>
    /// Chart control that renders either through the graph control or as an image from a chart page.
    /// </summary>
    public class BtTeeChart : FlashGraphControl
    {

        /// <summary>
        /// Set through PanelItemType and upper-cased in Render, so "tablerow" and "TableRow" pick
        /// the same layout; any other value, including empty, falls to the plain base render.
        /// </summary>
        private string panelItemType = "";

        #region Parameters
        
        /// <summary>
        /// Evaluated once per control instance, so the default window runs from three months before
        /// the control is built up to EndDate's default of the same moment.
        /// </summary>
        private DateTime startDate = DateTime.Now.AddMonths(-3);

        public DateTime StartDate
        {
            get {
                return startDate;
            }
            set { startDate = value;}
        }

        private DateTime endDate = DateTime.Now;
        public DateTime EndDate
        {
            get { 
                return endDate;
            }
            set {
                endDate = value;
            }
        }

        private string client = "ALL";

        public string Organisation
        {
            get {
                return client;
            }
            set {
                client = value;
            }
        }
        /// <summary>
        /// Held as text so a non-numeric value can never reach Convert.ToInt32; the getter turns it
        /// into 0 instead.
        /// </summary>
        private string callid = "0";

        public int CallId
        {
            get
            {
                // Anything that is not numeric reads back as 0 rather than throwing, so 0 doubles
                // as "no call selected".
                if (!Utils.IsNumeric(callid))
                {
                    return 0;
                }
                else
                {
                    return Convert.ToInt32(callid);
                }
            }
            set
            {
                callid = value.ToString();
            }
        }

        private string site = "ALL";

        public string Customer
        {
            get {
                return site;
            }
            set {
                site = value;
            }
        }

        private string _messageCode = "";

        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string MessageCode
        {
            get {
                return _messageCode;
            }
            set {
                // Stored lower-cased, so comparisons against this value must use lower-case text.
                _messageCode = value.ToLower();
            }
        }

       

        private BtChartName chartName;

        public BtChartName ChartName
        {
            get {
                return chartName;
            }
            set {
                chartName = value; 
            }
        }

        private BtChartPeriod period;

        public BtChartPeriod Period
        {
            get {
                return period;
            }
            set {
                period = value;
            }
        }

        /// <summary>
        /// The way the chart is laid out in the panel
        /// </summary>
        [DefaultValue(""), Bindable(true), Category("Appearance")]
        public string PanelItemType
        {
            get
            {
                return panelItemType;
            }
            set
            {
                panelItemType = value;
            }
        }

        private BtChartMode chartMode;

        public BtChartMode ChartMode
        {
            get {
                return chartMode;
            }
            set {
                chartMode = value;
            }
        }

        public PageMode UseMode
        {
            get
            {
                return this.PageContext.Mode;
            }
        }

        public PageCommon PageContext
        {
            get
            {
                // Casts the hosting page; a page that does not derive from PageCommon throws
                // InvalidCastException here, and Render swallows it, so the chart silently draws
                // nothing.
                return ((PageCommon) this.Page.Page);
            }
        }

        /// <summary>
        /// The title of the x axis
        /// </summary>
        public string XAxisName
        {
            get
            {
                // Reading gives whatever the axis holds now, which may already be translated by
                // the setter or by OnPreRender.
                return  this.XAxis.Legend;
            }
            set
            {
                // Translation happens on set, and OnPreRender translates the axis legend again, so
                // a translated text that is itself a translation key would be translated twice.
                this.XAxis.Legend = LanguageLoader.Translate(value);
            }
        }
        /// <summary>
        /// The title of the y axis
        /// </summary>
        public string YAxisName
        {
            get
            {
                return this.YAxis.Legend;
            }
            set
            {
                this.YAxis.Legend = LanguageLoader.Translate(value);
            }
        }
        /// <summary>
        /// The title of the graph
        /// </summary>
        public string Legend
        {
            get
            {
                return this.Title.Legend;
            }
            set
            {
                this.Title.Legend = LanguageLoader.Translate(value);
            }
        }
        /// <summary>
        /// Show the title of the graph
        /// </summary>
        public string ShowLegend
        {
            get
            {
                // Yields "TRUE" or "FALSE", matching the exact text the setter compares against.
                return System.Convert.ToString(this.Title.Visible).ToUpper();
            }
            set
            {
                // Only the exact upper-case "TRUE" turns the title on; "true" or "True" hide it.
                this.Title.Visible = value == "TRUE";
            }
        }


        string _showMarks = "";
        /// <summary>
        /// Show the marks on the series
        /// </summary>
        public string ShowMarks
        {
            get
            {
                // Upper-cased on read so the value passed to the chart page is always
                // "TRUE"/"FALSE"-style regardless of how it was set.
                return _showMarks.ToUpper();
            }
            set
            {
                _showMarks = value; ;
            }
        }

        /// <summary>
        /// The title of the first colour series
        /// </summary>
        public string S1Name
        {
            get
            {
                return _series1Name;
            }
            set
            {
                // Single quotes are stripped after translation; the name is later written into the
                // chart page address without escaping.
                _series1Name = LanguageLoader.Translate(value).Replace("'", "");
            }
        }
        /// <summary>
        /// The title of the second colour series
        /// </summary>
        public string S2Name
        {
            get
            {
                return _series2Name;
            }
            set
            {
                _series2Name = LanguageLoader.Translate(value).Replace("'", "");
            }
        }
        /// <summary>
        /// Extra arg1
        /// </summary>
        private string _arg1;
        public string Arg1
        {
            get
            {
                return _arg1;
            }
            set
            {
                _arg1 = value;
            }
        }

        /// <summary>
        /// Extra arg2
        /// </summary>
        private string _arg2;
        public string Arg2
        {
            get
            {
                return _arg2;
            }
            set
            {
                _arg2 = value;
            }
        }
        /// <summary>
        /// Extra arg3
        /// </summary>
        private string _arg3;
        public string Arg3
        {
            get
            {
                return _arg3;
            }
            set
            {
                _arg3 = value;
            }
        }

        /// <summary>
        /// Extra arg4
        /// </summary>
        private string _arg4;
        public string Arg4
        {
            get
            {
                return _arg4;
            }
            set
            {
                _arg4 = value;
            }
        }


        /// <summary>
        /// The titles of the first and second colour series
        /// </summary>
        private string _series1Name = "";
        private string _series2Name = "";
       


        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // default the chart mode based on the paramerter, but if it doesnt exist use teechart
            try
            {
                // The lookup is case-insensitive and falls back to "TeeChart" when the parameter
                // is absent; an unknown name makes Enum.Parse throw, which the catch maps to
                // TeeChart.
                ChartMode = (BtChartMode)Enum.Parse(typeof(BtChartMode), Utils.sParameter("BtChartMode", BtChartMode.TeeChart.ToString()), true);
            }
            catch
            {
                ChartMode = BtChartMode.TeeChart;
            }
        }

        /// <summary>The open and closed results of an accumulation as the Open and Closed series</summary>
        private void AddOpenAndClosed(System.Data.DataView open, System.Data.DataView closed)
        {
            DataSeries d1 = new DataSeries("Open");
            DataSeries d2 = new DataSeries("Closed");

            d1.DataSource = open;
            d2.DataSource = closed;

            DataSeries.Add(d1);
            DataSeries.Add(d2);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // TeeChart mode draws an img pointing at a separate chart page, so no data is queried or
            // bound here.
            if (ChartMode == BtChartMode.TeeChart) return;

            
            // Legends are translated again at render time because they may have been set directly
            // on the chart parts rather than through the translating properties.
            Title.Legend = LanguageLoader.Translate(Title.Legend);
            XAxis.Legend = LanguageLoader.Translate(XAxis.Legend);
            YAxis.Legend = LanguageLoader.Translate(YAxis.Legend);

            switch (ChartName)
            {
                case BtChartName.AccumulativeSummary:
                    {
                        // this query handles itself so just call it
                        BtChartAccumulativeSummary.ChartAlgorithm a = new BtChartAccumulativeSummary.ChartAlgorithm(this);
                        // Query must run before the results are read; the series below take
                        // whatever ResultsOpen and ResultsClosed hold once it returns.
                        a.Query();
                        
                        // the query should populate our data sources so add them and rebind
                        AddOpenAndClosed(a.ResultsOpen, a.ResultsClosed);

                        break;
                    }

                case BtChartName.AccumulativeSummaryFR:
                    {
                        // this query handles itself so just call it
                        BtChartAccumulativeSummaryFr.ChartAlgorithmFr a = new BtChartAccumulativeSummaryFr.ChartAlgorithmFr(this);
                        a.Query();

                        // the query should populate our data sources so add them and rebind
                        AddOpenAndClosed(a.ResultsOpen, a.ResultsClosed);

                        break;
                    }

                case BtChartName.AccumulativeSummaryRMA:
                    {
                        // this query handles itself so just call it
                        BtChartAccumulativeSummaryRma.ChartAlgorithmRma a = new BtChartAccumulativeSummaryRma.ChartAlgorithmRma(this);
                        a.Query();
                        
                        // the query should populate our data sources so add them and rebind
                        AddOpenAndClosed(a.ResultsOpen, a.ResultsClosed);
                        
                        break;
                    }

                case BtChartName.AccumulativeSummaryTT:
                    {
                        // this query handles itself so just call it
                        BtChartAccumulativeSummaryTt.ChartAlgorithmTt a = new BtChartAccumulativeSummaryTt.ChartAlgorithmTt(this);
                        a.Query();
                       
                        // the query should populate our data sources so add them and rebind
                        AddOpenAndClosed(a.ResultsOpen, a.ResultsClosed);

                        break;
                    }

                case BtChartName.GenericAssignedBySeverity:
                    {
                        // this query handles itself so just call it
                        BtChartGenericAssignedBySeverity.ChartAlgorithm a = new BtChartGenericAssignedBySeverity.ChartAlgorithm();
                        // Unlike the other cases, this algorithm is built without the control, so
                        // it cannot see the control's dates, organisation or customer.
                        a.Query();

                        // the query should populate our data sources so add them and rebind
                        // We need to add a data series - in most cases you can just add a data table here, but 
                        // for the pie charts we need to inform the series which field to use to get the slice labels
                        DataSeries d = new DataSeries("Severity");
                        // The pie needs the name of the field holding the slice labels; without it
                        // the slices carry no legend text.
                        d.DataLegendField = "Label";
                        d.DataSource = a.TicketsSeverity;
                        DataSeries.Add(d);

                        break;
                    }

                case BtChartName.GenericRaisedBySeverity:
                    {
                        // this query handles itself so just call it
                        BtChartGenericRaisedBySeverity.ChartAlgorithm a = new BtChartGenericRaisedBySeverity.ChartAlgorithm();
                        a.Query();

                        // the query should populate our data sources so add them and rebind
                        // We need to add a data series - in most cases you can just add a data table here, but 
                        // for the pie charts we need to inform the series which field to use to get the slice labels
                        DataSeries d = new DataSeries("Severity");
                        d.DataLegendField = "Label";
                        d.DataSource = a.Results;
                        DataSeries.Add(d);

                        break;
                    }

                case BtChartName.ResponseTimesSingleTT:
                    {
                        // this query handles itself so just call it
                        BtChartResponseTimesSingleTT.ChartAlgorithm a = new BtChartResponseTimesSingleTT.ChartAlgorithm(this);
                        a.Query();

                        // the query should populate our data sources so add them and rebind
                        DataSeries.Add(a.Results);
                        break;
                    }

                default:
                    // An unknown chart name leaves without calling DataBind, so no series is
                    // bound.
                    return;
            }

            // now bind the query 
            this.DataBind();
            
        }

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // Pages whose mode hides this control output nothing, not even the surrounding
                // table row.
                if (!this.UseMode.IsVisible(this) || this.Visible == false)
                {
                    return;
                }

                string graphStr = "";

                // "TABLEROW" puts a legend cell before the chart, "TABLEROWWIDE" lets the chart
                // span three columns, and anything else renders the bare chart with no row.
                switch (PanelItemType.ToUpper())
                {
                    case "TABLEROW":
                        {
                            output.Write("<tr title=\"" + this.ToolTip + "\">\n");
                            output.Write("<td valign='middle' class=\"Legend\">&nbsp;" + Legend + "</td>\n");
                            output.Write("<td valign='middle' class='ListItemText'>\n");
                            if (this.ChartMode != BtChartMode.TeeChart)
                            {
                                base.Render(output);
                            }
                            else
                            {
                                // The chart page is named after the ChartName enum value, e.g.
                                // ChartName AccumulativeSummary with Width 400 and Height 300
                                // gives
                                // ".../TeeChart/AccumulativeSummary.aspx?Width=400&Height=300".
                                graphStr = Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/TeeChart/" + ChartName +  ".aspx?Width=" + this.Width.Value + "&Height=" + this.Height.Value;

                                // add all the args
                                graphStr += "&Arg1=" + Arg1 + "&Arg2=" + Arg2 + "&Arg3=" + Arg3 + "&Arg4=" + Arg4 + "&XAxisName=" + XAxisName + "&YAxisName=" + YAxisName + "&S1Name=" + S1Name + "&S2Name=" + S2Name +"&ShowMarks=" + ShowMarks + "&ShowLegend=" + ShowLegend;

                                output.Write("<img src=\"" + graphStr + "\" Width=" + Width + "&Height=" + Height + ">");
                            }
                            output.Write("</td><td>\n");
                            output.Write("</td>\n");
                            output.Write("</tr>\n");
                            break;
                        }

                    case "TABLEROWWIDE":
                        {
                            output.Write("<tr title=\"" + this.ToolTip + "\">\n");
                            output.Write("<td colspan='3' valign='middle' class='ListItemText'>\n");
                            if (this.ChartMode != BtChartMode.TeeChart)
                            {
                                base.Render(output);
                            }
                            else
                            {
                                graphStr = Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/TeeChart/" + ChartName + ".aspx?Width=" + this.Width.Value + "&Height=" + this.Height.Value;

                                // add all the args
                                graphStr += "&Arg1=" + Arg1 + "&Arg2=" + Arg2 + "&Arg3=" + Arg3 + "&Arg4=" + Arg4 + "&XAxisName=" + XAxisName + "&YAxisName=" + YAxisName + "&S1Name=" + S1Name + "&S2Name=" + S2Name + "&ShowMarks=" + ShowMarks + "&ShowLegend=" + ShowLegend;

                                // Unlike the TABLEROW layout, this image sets no size attributes
                                // and relies on the Width and Height passed in the address.
                                output.Write("<img src=\"" + graphStr + "\">");
                            }
                            output.Write("</td>\n");
                            output.Write("</tr>\n");
                            break;
                        }

                    default:
                        {
                            base.Render(output);
                            break;
                        }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
