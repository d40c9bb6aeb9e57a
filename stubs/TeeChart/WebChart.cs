// Stand-in for the TeeChart renderer: the web chart holder, which only hands out its Chart.
namespace Steema.TeeChart.Web
{
    public class WebChart
    {
        private readonly Chart chart = new Chart();

        public Chart Chart
        {
            get { return chart; }
        }
    }
}
