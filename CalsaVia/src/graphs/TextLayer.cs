/*
 * A layer with a default name that draws nothing and ignores background scaling.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CalsaVia.graphs
{
	internal class TextLayer : Layer 
	{
		public TextLayer(Size s) : base(s) { }

		public TextLayer() { }

		public override string Name
		{
			get 
			{ 
				// The name is set lazily on first read, so it is "Text Layer" unless assigned.
				if (base.Name == null) 
				{
					base.Name = "Text Layer";
				}

				return base.Name; 
			}
			set { base.Name = value; }
		}

		public override void Render(ref GraphicsUnit myUnits, Image image, System.Drawing.Graphics g)
		{
		}

		public override void OnBackgroundScaled(Layer sender, LayerScaledEvent arg)
		{
		}
	}
}
