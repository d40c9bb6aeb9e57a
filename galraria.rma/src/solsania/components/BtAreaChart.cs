/*
 * Declares enums for the chart components: how a chart is drawn (TeeChart or a Flash 2D bar
 * chart), the period it groups by, and which named chart to build.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using solsania;

using CalsaVia;
using CalsaVia.Interfaces;

#region using Steema.TeeChart;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
#endregion

namespace solsania.components
{
    public enum BtChartMode
    {
        TeeChart, Flash2DBarChart
    }

    public enum BtChartPeriod
    {
        Day, Month, Year
    };

    public enum BtChartName
    {
        AccumulativeSummary, AccumulativeSummaryFR, AccumulativeSummaryRMA, AccumulativeSummaryTT,
        GenericAssignedBySeverity, GenericRaisedBySeverity, ResponseTimesSingleTT
    }
}
