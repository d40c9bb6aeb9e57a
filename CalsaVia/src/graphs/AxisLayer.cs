using System.Drawing;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Draws the X axis along the bottom and the Y axis up the left side, Margin pixels in from the
	/// edges of the layer.
	/// </summary>
	internal class AxisLayer : Layer
	{
		/// <summary>
		/// Gap in pixels between the layer's edges and the axes; the series layers draw inside it too.
		/// </summary>
		internal const int Margin = 10;

		public AxisLayer()
		{
			this.Name = "Axis Layer";
		}

		public override void Render(ref GraphicsUnit myUnits, Image image, Graphics g)
		{
			int bottom = this.Size.Height - Margin;

			g.DrawLine(Pens.Black, Margin, Margin, Margin, bottom);
			g.DrawLine(Pens.Black, Margin, bottom, this.Size.Width - Margin, bottom);
		}

		/// <summary>
		/// The axes are drawn in pixels, so they take the background's new size.
		/// </summary>
		public override void OnBackgroundScaled(Layer sender, LayerScaledEvent arg)
		{
			this.Size = sender.Size;
		}
	}
}
