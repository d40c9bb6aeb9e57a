using System;
using System.Collections;
using System.Drawing;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Draws a list of DataPoints as bars standing on the X axis, one per point in list order; the
	/// largest Y reaches the top margin. A point with no colour set is drawn blue. Any other item in the
	/// list throws InvalidCastException.
	/// </summary>
	internal class DataSeriesLayer : Layer
	{
		protected IList data;

		public DataSeriesLayer(string name, IList data)
		{
			this.Name = name;
			this.data = data;
		}

		public override void Render(ref GraphicsUnit myUnits, Image image, Graphics g)
		{
			int maxY = 0;

			foreach (DataPoint point in this.data)
			{
				maxY = Math.Max(maxY, point.Y);
			}

			// No points, or none above zero: nothing to draw.
			if (maxY == 0) return;

			int bottom = this.Size.Height - AxisLayer.Margin;
			int barWidth = (this.Size.Width - 2 * AxisLayer.Margin) / this.data.Count;

			for (int i = 0; i < this.data.Count; i++)
			{
				DataPoint point = (DataPoint) this.data[i];
				int barHeight = (bottom - AxisLayer.Margin) * point.Y / maxY;

				using (Brush brush = new SolidBrush(point.Color.IsEmpty ? Color.Blue : point.Color))
				{
					g.FillRectangle(brush, AxisLayer.Margin + i * barWidth + 1, bottom - barHeight, barWidth - 2, barHeight);
				}
			}
		}

		public override void OnBackgroundScaled(Layer sender, LayerScaledEvent arg)
		{
			this.Size = sender.Size;
		}
	}
}
