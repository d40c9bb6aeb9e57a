/*
 * Embeds a chart in a row of a PAD table and wraps the graph control's output in table-row markup
 * chosen by PanelItemType. On load it fixes the chart to single-call response times, hides the
 * title, takes the call id from the page mode's database keys and starts with a height of 1.
 * Before rendering, unless ChartMode is 0, it queries the response-times algorithm, adds the
 * results as one data series and binds. Binding raises ItemDataBound for each item, and the
 * handler grows the height and labels and colours each point. Render then applies the support and
 * visibility checks before writing any markup.
 */
namespace solsania.components
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using CalsaVia.graphs;
	using System.Resources;
	using System.Drawing;

    /// <summary>
    /// BtTableRowImage allows a graph to be embedded into a pad.
    /// </summary>
    [DefaultProperty("Text"), 
	ToolboxData("<{0}:BtTableRowImage runat=server></{0}:BtTableRowImage>")]
    public class BtTableRowImage : FlashGraphControl
    {
        /// <summary>
        /// This is matched case-insensitively in Render, and any unrecognised value falls through
        /// to plain base rendering.
        /// </summary>
        private string panelItemType = "";
        /// <summary>
        /// MessageCode is stored lower-cased, and nothing in this class reads it.
        /// </summary>
        private string _messageCode = "";
        /// <summary>
        /// The string flags are stored upper-cased by their setters, so Render compares them only
        /// with "TRUE".
        /// </summary>
        private string _visibleRegardless = "";
        private string _enableRegardless = "";
        private string _restrictToSupport = "";

        /// <summary>
        /// GraphMode is set before base.OnInit, so the base class initialises in CSFC mode.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //Initialise the Flash chart to use a CSFC graph. CSFC graphs are charts that are loaded from
            //a prepackaged xml file.
            this.GraphMode = CalsaVia.graphs.GraphMode.CSFC;
            // Call the OnInit() method of the base class
            base.OnInit(e);
        }

        /// <summary>
        /// The handler is subscribed after base.OnLoad and before the PreRender binding that raises
        /// the event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Call the OnLoad() method of the base class
            base.OnLoad(e);

            //add our DataItemBound event to the collection of subscribers.
            this.ItemDataBound += 
            new FlashGraphDataEventHandler(ImageResponseTimesDataItemHandler);
            
            // Properties from markup are applied before OnLoad, so this replaces any chart name
            // given there.
            this.ChartName = BtChartName.ResponseTimesSingleTT;
                        
            ShowLegend = false;
            // The setter reads from PageContext, which requires the page to be a PageCommon.
            CallId = PageContext.Mode.DbKeys.CallId;
            this.Width=380;
            // The starting height of 1 is meant to be enlarged by the data-point handler, which
            // grows it for each bound point.
            this.Height=1;
            this.BackgroundColor=System.Drawing.Color.Transparent;
        }

        [DefaultValue(""), Category("Appearance"), Bindable(true)]
        public string MessageCode
        {
            get
            {
                return _messageCode;
            }
            set
            {
                // ToLower on a null value throws here. The same holds for the other flag setters
                // with ToUpper.
                _messageCode = value.ToLower();
            }
        }

        /// <summary>
        /// The type of panel item the graph is to be embedded in. This is one of "TableRow", "TableRowWide",
        /// "CompositeTableRowOpen", or "CompositeTableRowClose".
        /// </summary>
        [Category("Appearance"), Bindable(true), DefaultValue("")]
        public string PanelItemType
        {
            get
            {
                return panelItemType;
            }
            set
            {
                this.panelItemType = value;
            }
        }

        [DefaultValue(""), Category("Appearance"), Bindable(true)]
        public string Legend
        {
            get
            {
                return this.Title.Legend;
            }
            set
            {
                // The value is translated as it is stored, so the getter returns the translated
                // text.
                this.Title.Legend=LanguageLoader.Translate(value);
            }
        }

        /// <summary>
        /// If set to "TRUE" the graph will be rendered in update mode whether visible or not. Default is "".
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string VisibleRegardless
        {
            get
            {
                return _visibleRegardless;
            }
            set
            {
                // Upper-casing makes "true" or "True" in markup count the same as "TRUE".
                _visibleRegardless = value.ToUpper();
            }
        }

        [DefaultValue(""), Category("Appearance"), Bindable(true)]
        public string EnableRegardless
        {
            get
            {
                return _enableRegardless;
            }
            set
            {
                _enableRegardless=value.ToUpper();
                   
            }
        }

        /// <summary>
        /// If set to "TRUE" the graph is only visible on pads for support users. Default is ""
        /// </summary>
        public string RestrictToSupport
        {
            get
            {
                return _restrictToSupport;
            }
            set
            {
                _restrictToSupport = value.ToUpper();
            }
        }

        public PageMode UseMode 
        {
            get 
            {return PageContext.Mode;}
        }

        // Access the PAD in which this FlashGraphControl is embedded.
        public PageCommon PageContext 
        {
            
            // This is a direct cast, so it throws InvalidCastException when the hosting page is
            // not a PageCommon.
            get 
            {return (PageCommon)this.Page.Page;}
        }

        public int CallId
        {
            get
            {
                return this.callId;
            }
            set
            {
                this.callId = value;
            }
        }

        public bool ShowLegend
        {
            get
            {
                // Title visibility is shared with the ChartObject case of the bound-item handler,
                // which hides the title again during binding.
                return this.Title.Visible;
            }
            set
            {
                this.Title.Visible = value;
            }
        }

        // called before the control is rendered so we can initialise DataSeries.
        protected override void OnPreRender(EventArgs e)
        {
            // The base PreRender runs first, and the series is added only afterwards.
            base.OnPreRender(e);

            // if ChartMode == 0 we're using plain old csfc graph no need to initialise series 
            // charting the results.
            if (this.ChartMode == 0)
                return;

            // Only the response-times chart has a series built here. Any other chart name renders
            // with no series added.
            switch (this.ChartName)
            {
                case
                    BtChartName.ResponseTimesSingleTT:
                    BtChartResponseTimesSingleTT.ChartAlgorithm cbc1 = new BtChartResponseTimesSingleTT.ChartAlgorithm(this);
                    cbc1.Query();
                    DataSeries dc1 = new DataSeries("Response Times");
                    dc1.DataSource = cbc1.Results;
                    dc1.DataYField = "X";
                    dc1.DataXField = "Y";
                    dc1.DataLegendField = "Label";
                    this.DataSeries.Add(dc1);
                    // DataBind raises ItemDataBound for each item, so the height and the point
                    // labels are set during this call, before Render.
                    DataBind();
                    break;
                default:
                    break;
            }
        }
    
        /// <summary>
        /// This lets subclasses reach the base graph rendering without this class's row wrapping.
        /// </summary>
        protected void BaseRender(HtmlTextWriter output) 
		{
			base.Render(output);
		}

        /// <summary>
        /// The checks run in a fixed order. First the support restriction applies, even in update
        /// mode. Then visibility is checked, and that check is skipped only when VisibleRegardless
        /// is "TRUE" and the page is in UPDATE mode.
        /// </summary>
        protected override void Render(HtmlTextWriter output)									
        {
            try
            {
                // If this implementation of this control is for support users, restrict
                // rendering to support agents.
                if (this.RestrictToSupport == "TRUE" && !galraria.rma.Utils.IsSupportUser)
                    return;

                // If we want to see this control's html render whether visible or not
                // and we are in update mode then the visibility check is skipped.
            
                if (!(this.VisibleRegardless == "TRUE" && this.UseMode.Mode == PageMode.PageModes.UPDATE))
                {
                    // The control must pass both the page mode's visibility rule and its own
                    // Visible flag.
                    if (!(this.UseMode.IsVisible(this) && this.Visible))
                        return;
                }

                // This image tag is written instead of the chart when ChartMode is 0. It uses the
                // control's "src" attribute and width.
                string html = String.Format("<img src=\"{0}\" width=\"{1}\"></img>",
                    Attributes["src"],
                    Width.ToString(),
                    Height.ToString());
                
                
                // Example: "CompositeTableRowOpen" becomes "COMPOSITETABLEROWOPEN" and matches
                // that case.
                switch (this.PanelItemType.ToUpper())
                {
                    case "TABLEROW":
                        output.Write("<tr title=\"" + this.ToolTip + "\">\n");
                        output.Write("<td valign='middle' class=\"Legend\">&nbsp;" + this.Legend + "</td>\n");
                        output.Write("<td valign='middle' class='ListItemText'>\n");
                        if (this.ChartMode != 0)
                            base.Render(output);
                        else
                            output.WriteLine(html);
                        output.Write("</td><td>\n");
                        output.Write("</td>\n");
                        output.Write("</tr>\n");
                        break;

                    case "TABLEROWWIDE":
                        output.Write("<tr title=\"" + this.ToolTip + "\">\n");
                        output.Write("<td colspan='2' valign='middle' class='ListItemText'>\n");
                        if (this.ChartMode != 0)
                            base.Render(output);
                        else
                            output.WriteLine(html);
                        output.Write("</td><td>\n");
                        output.Write("</td>\n");
                        output.Write("</tr>\n");
                        break;

                    // This writes the row, the legend cell and the left half of a nested table,
                    // and leaves them open. A CompositeTableRowClose item must follow it to close
                    // them.
                    case "COMPOSITETABLEROWOPEN":
                        output.Write("<tr title=\"" + this.ToolTip + "\">\n");
                        output.Write("<td valign='middle' class=\"Legend\">&nbsp;" + this.Legend + "</td>\n");
                        output.Write("<td valign='middle' class='ListItemText'>\n");
                        output.Write("<table width=100% cellpadding=0 cellspacing=0><tr><td width=\"50%\" align=\"left\">\n");
                        if (this.ChartMode != 0)
                            base.Render(output);
                        else
                            output.WriteLine(html);
                        output.Write("</td>");
                        break;

                    // This writes the right-hand cell and closes the nested table and outer row
                    // left open by the preceding Open item. Its own Legend is not written.
                    case "COMPOSITETABLEROWCLOSE":
                        output.Write("<td width=\"50%\" align=\"left\">");
                        if (this.ChartMode != 0)
                            base.Render(output);
                        else
                            output.WriteLine(html);
                        output.Write("</td></tr></table>");
                        output.Write("</td><td>\n");
                        output.Write("</td>\n");
                        output.Write("</tr>\n");
                        break;

                    default:
                        // Without a panel type, the graph is written with no surrounding row
                        // markup.
                        base.Render(output);
                        break;
                }           
            }
            catch (Exception ex)
            {
                // Any exception during rendering is logged and swallowed, so whatever was written
                // before the error stays in the output.
                galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Error, "", "BtTextBox - " + ex.Message);
            }
        }
     
        private BtChartMode chartMode;

        /// <summary>
        /// The stored value is Flash2DBarChart only when set that way. Otherwise every read
        /// re-parses the "BtChartMode" parameter case-insensitively, with TeeChart as the default.
        /// A parse failure stores and returns TeeChart.
        /// </summary>
        public BtChartMode ChartMode
        {
            get 
            {
                if (this.chartMode != BtChartMode.Flash2DBarChart)
                    try
                    {
                        chartMode = (BtChartMode)Enum.Parse(typeof(BtChartMode),
                            galraria.rma.Utils.sParameter("BtChartMode", (BtChartMode.TeeChart).ToString()), true);
                    }
                    catch
                    {
                        // The catch assigns through the setter so that the return below gives
                        // TeeChart.
                        this.ChartMode = BtChartMode.TeeChart;
                    }

                return this.chartMode;
            }
           
            set
            {
                this.chartMode = value;
            }
        }

        private BtChartName chartName;

        /// <summary>
        /// get/set the chart name. Determines which algorithm is instantiated
        /// as the primary chart rendering engine.
        /// </summary>
        public BtChartName ChartName
        {
            get { return this.chartName; }
            set { this.chartName = value; }
        }

        private BtChartPeriod period;

        /// <summary>
        /// Graph Period.
        /// </summary>
        public BtChartPeriod Period
        {
            get
            {
                return this.period;
            }
            set
            {
               this.period=value;
            }
        }
    
		/// <summary>
		/// This backs CallId, which OnLoad fills from the page mode's database keys.
		/// </summary>
		private int callId= 0;


        /// <summary>
        /// Triggered when a data item is bound to our charting control.
        /// </summary>
        public void ImageResponseTimesDataItemHandler(object sender, FlashGraphDataItemEventArgs e)
        {

            // This handler is only subscribed on this control, so sender is this instance and the
            // cast succeeds.
            BtTableRowImage bs = (BtTableRowImage) sender;

            switch (e.ItemType)
            {
                case FlashGraphDataItemEventArgs.DataItem.DataPoint:
                    
                    // if we're in here a data point is being bound to us.
                    DataPoint dp = e.Item as DataPoint;

                    // ensure height of graph is enough to accommodate all the data points rendered
                    int width = System.Convert.ToInt32(bs.Height.Value);
                    // The height grows 25 for each data point, with a floor of 50. Starting from
                    // 1, the first point gives max(50, 26) = 50, the second 75 and the third 100.
                    width+=25;
                    bs.Height=Unit.Parse(Math.Max(50,width).ToString());							

                    // Y is read as a number of days. Examples: 0.0005 gives 43 secs, 0.01 (864 s)
                    // gives "14m 24s", 0.5 gives "12h " and 1.25 gives "1d 6h".
                    TimeSpan ts = TimeSpan.FromDays(dp.Y);
                    string t = "";
                    if (ts.Days==0 && ts.Hours==0 && ts.Minutes<1)
                    {
                        t=ts.Seconds + "<small>&nbspsecs</small> ";
                    }
                    else if (ts.Days==0 && ts.Hours<1)
                    {
                        t=ts.Minutes  + "m " + ((ts.Seconds != 0)?ts.Seconds+ "s":"");
                    }
                    else if (ts.Days<1)
                    {
                        t= ts.Hours  + "h " + ((ts.Minutes != 0)?ts.Minutes+ "m":"");
                    }
                    else
                    {
                        t= ts.Days + "d " + ((ts.Hours != 0)?ts.Hours+ "h":"");
                    }

                    // A point whose legend is exactly "New" is yellow, and every other point is
                    // red. Both get the formatted duration appended in brackets.
                    switch (dp.Legend)
                    {
                        case "New":
                            dp.Color= System.Drawing.Color.Yellow;
                            dp.Legend = dp.Legend + " ( " + t + ")";
                            break;
                    
                        default:
                            
                            dp.Legend.ToCharArray();
                            dp.Color= System.Drawing.Color.Red;
                            dp.Legend = dp.Legend + " ( " + t  + ")";
                            break;
                    }
                    break;
                // The chart object arrives during binding, so the title is hidden here even if
                // ShowLegend was set true. Only the Y axis stays visible, and its legend is
                // blanked.
                case FlashGraphDataItemEventArgs.DataItem.ChartObject :
                    bs.Title.Visible=false;
                    bs.XAxis.Visible=false;
                    bs.YAxis.Visible=true;
                    bs.YAxis.Legend="";
                    break;
                case FlashGraphDataItemEventArgs.DataItem.DataSeries  :
                    break;
                case FlashGraphDataItemEventArgs.DataItem.DataSource :
                    break ;
                default :
                    break;
            }
        }    
    }
}
