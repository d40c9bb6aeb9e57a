using System.Drawing;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Fills the layer's whole size with one colour. When it is drawn at another size than the last
	/// time it raises LayerScaled, so the layers bound to it take the new size too.
	/// </summary>
	internal class BackgroundLayer : Layer
	{
		private Color colour = Color.White;
		private Size scaledSize = Size.Empty;

		public event LayerScaledHandler LayerScaled;

		public BackgroundLayer()
		{
			this.Name = "Background Layer";
		}

		public Color Colour
		{
			get { return this.colour; }
			set { this.colour = value; }
		}

		public override void Render(ref GraphicsUnit myUnits, Image image, Graphics g)
		{
			if (this.Size != this.scaledSize)
			{
				this.scaledSize = this.Size;

				if (this.LayerScaled != null)
				{
					this.LayerScaled(this, new LayerScaledEvent());
				}
			}

			using (Brush brush = new SolidBrush(this.colour))
			{
				g.FillRectangle(brush, 0, 0, this.Size.Width, this.Size.Height);
			}
		}

		/// <summary>
		/// The background is the layer that scales, so it has nothing to follow.
		/// </summary>
		public override void OnBackgroundScaled(Layer sender, LayerScaledEvent arg)
		{
		}
	}
}
