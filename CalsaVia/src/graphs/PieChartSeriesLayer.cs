using System;
using System.Collections;
using System.Drawing;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Draws its DataPoints as the segments of one pie, each segment's share of the circle being its
	/// share of the Y total. It starts with no points, so until it is given some it draws nothing.
	/// </summary>
	internal class PieChartSeriesLayer : DataSeriesLayer
	{
		public PieChartSeriesLayer(string name) : base(name, new ArrayList())
		{
		}

		public override void Render(ref GraphicsUnit myUnits, Image image, Graphics g)
		{
			int total = 0;

			foreach (DataPoint point in this.data)
			{
				total += point.Y;
			}

			if (total == 0) return;

			int diameter = Math.Min(this.Size.Width, this.Size.Height) - 2 * AxisLayer.Margin;
			Rectangle bounds = new Rectangle(AxisLayer.Margin, AxisLayer.Margin, diameter, diameter);
			float start = 0;

			foreach (DataPoint point in this.data)
			{
				float sweep = 360f * point.Y / total;

				using (Brush brush = new SolidBrush(point.Color.IsEmpty ? Color.Blue : point.Color))
				{
					g.FillPie(brush, bounds, start, sweep);
				}

				start += sweep;
			}
		}
	}
}
