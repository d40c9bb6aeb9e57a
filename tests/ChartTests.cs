using System.Data;
using System.Drawing;
using System.IO;
using System.Web.UI.WebControls;
using solsania.components;
using Steema.TeeChart.Styles;
using Xunit;

namespace Tests
{
	public class ChartTests
	{
		/// <summary>
		/// The chart a BtChart* control sets up before adding its series.
		/// </summary>
		private class Chart : BtChartBaseClass
		{
			public Steema.TeeChart.Chart Initialise()
			{
				InitialiseTeechart();
				return tChart1;
			}
		}

		/// <summary>
		/// The top row holding a pixel of the colour in the columns from left to right, or -1.
		/// </summary>
		private static int Top(Bitmap image, Color colour, int left, int right)
		{
			for (int y = 0; y < image.Height; y++)
				for (int x = left; x < right; x++)
					if (image.GetPixel(x, y).ToArgb() == colour.ToArgb())
						return y;
			return -1;
		}

		[Fact]
		public void ChartControlWritesItsSeriesAsAPngOfTheControlsSize()
		{
			DataTable table = new DataTable();
			table.Columns.Add("X", typeof(int));
			table.Columns.Add("Y", typeof(double));
			table.Columns.Add("LABEL");
			table.Rows.Add(1, 10.0, "Jan");
			table.Rows.Add(2, 40.0, "Feb");
			Chart control = new Chart();
			control.Width = Unit.Pixel(160);
			control.Height = Unit.Pixel(120);

			Steema.TeeChart.Chart chart = control.Initialise();
			Bar series = new Bar();
			series.DataSource = new DataView(table);
			series.XValues.DataMember = "X";
			series.YValues.DataMember = "Y";
			series.LabelMember = "LABEL";
			series.Marks.Visible = false;
			chart.Series.Add(series);
			chart.Legend.Visible = false;
			MemoryStream png = new MemoryStream();
			chart.Export.Image.PNG.Save(png);

			png.Position = 0;
			using (Bitmap image = new Bitmap(png))
			{
				Assert.Equal(new Size(160, 120), image.Size);
				// Both bars are drawn, the one for 40 reaching higher than the one for 10.
				int low = Top(image, Color.SteelBlue, 0, 80);
				int high = Top(image, Color.SteelBlue, 80, 160);
				Assert.True(low > 0 && high > 0 && high < low, low + " " + high);
			}
		}
	}
}
