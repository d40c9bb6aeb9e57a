using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Xml;
using CalsaVia.graphs;
using Xunit;

namespace Tests
{
	public class GraphTests : IDisposable
	{
		/// <summary>A fake request must not outlive its test</summary>
		public void Dispose()
		{
			HttpContext.Current = null;
		}

		/// <summary>
		/// Two rows shaped like the chart queries' results: X, Y and Label columns.
		/// </summary>
		private static DataView Rows()
		{
			DataTable table = new DataTable();
			table.Columns.Add("X", typeof(int));
			table.Columns.Add("Y", typeof(double));
			table.Columns.Add("Label", typeof(string));
			table.Rows.Add(1, 10.0, "New");
			table.Rows.Add(2, 40.0, "Open");
			return new DataView(table);
		}

		[Fact]
		public void GraphBuilderDrawsTheBoundPointsAsBarsOnTheBackground()
		{
			DataSeries series = new DataSeries("Tickets");
			series.DataSource = Rows();
			series.DataBind();
			((DataPoint) series.Data[1]).Color = Color.Red;

			GraphBuilder builder = new GraphBuilder("test");
			builder.Width = 100;
			builder.Height = 100;
			builder.BackgroundColour = Color.White;
			builder.DataSource = series.Data;
			builder.DataBind();
			MemoryStream png = new MemoryStream();
			builder.GenerateGraph(png);

			png.Position = 0;
			using (Bitmap image = new Bitmap(png))
			{
				Assert.Equal(new Size(100, 100), image.Size);
				// Plot area 10..90: the bar for Y=40 fills it, the bar for Y=10 is a quarter as high.
				Assert.Equal(Color.White.ToArgb(), image.GetPixel(30, 50).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(30, 85).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), image.GetPixel(70, 15).ToArgb());
			}
		}

		private class Chart : FlashGraphControl
		{
			public void Init()
			{
				this.OnInit(EventArgs.Empty);
			}
		}

		private static void Request(string query, TextWriter output, HttpSessionStateContainer session)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("chart.aspx", "http://localhost/chart.aspx", query), new HttpResponse(output));
			SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, session);
		}

		[Fact]
		public void FlashGraphControlServesItsBoundSeriesAsChartXml()
		{
			HttpSessionStateContainer session = new HttpSessionStateContainer("s", new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

			// Page request: bind and render the control; the player markup points at the data URL.
			Request("", new StringWriter(), session);
			Chart chart = new Chart();
			// Outside a hosted site the client id mode cannot come from web.config.
			chart.ClientIDMode = ClientIDMode.AutoID;
			chart.Width = 400;
			chart.Height = 300;
			DataSeries series = new DataSeries("Tickets");
			series.DataSource = Rows();
			series.DataLegendField = "Label";
			chart.DataSeries.Add(series);
			chart.ItemDataBound += delegate(object sender, FlashGraphDataItemEventArgs e)
			{
				if (e.ItemType == FlashGraphDataItemEventArgs.DataItem.DataPoint)
					((DataPoint) e.Item).Color = Color.Red;
			};
			chart.DataBind();
			StringWriter html = new StringWriter();
			chart.RenderControl(new HtmlTextWriter(html));
			Assert.Contains("image%3d" + chart.GetHashCode(), html.ToString());

			// The player's request for that URL gets the chart data.
			StringWriter xml = new StringWriter();
			Request("image=" + chart.GetHashCode(), xml, session);
			new Chart().Init();

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml.ToString());
			Assert.Equal("Tickets", doc.SelectSingleNode("/Chart/DataSet/DataSeries/@Legend").Value);
			XmlElement point = (XmlElement) doc.SelectSingleNode("/Chart/DataSet/DataSeries/DataPoint[2]");
			Assert.Equal("2 40 Open 0xFF0000", point.GetAttribute("X") + " " + point.GetAttribute("Y") + " "
				+ point.GetAttribute("Legend") + " " + point.GetAttribute("Colour"));
			Assert.Equal("40", doc.SelectSingleNode("/Chart/Axis[@Which='Y']/@MaxValue").Value);
		}
	}
}
