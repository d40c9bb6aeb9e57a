/*
 * Abstract base for a named drawing layer of a graph. It holds a size that defaults to 100 by 100;
 * subclasses handle background scaling and draw themselves onto an image through Render.
 */
using System.Drawing;

namespace CalsaVia.graphs
{
	abstract class Layer
	{
		private Size	layerSize;
        private string name;

		public	Layer(Size size)
		{
			layerSize = size;
		}
		public	Layer()
		{
			layerSize = new Size(100,100);
		}

		public	Size Size
		{
			get { return layerSize; }
			set { layerSize = value;}
		}

        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }
		public abstract void OnBackgroundScaled(Layer sender, LayerScaledEvent arg);

        public abstract void Render(ref GraphicsUnit myUnits, Image image, Graphics g);
    }

}
