using System.Collections;
using System.Drawing.Drawing2D;

using CalsaVia.graphs;

namespace CalsaVia.graphs 
{
	/// <summary>
	/// The order is fixed: background first, axis second, text last; the named properties depend on
	/// it.
	/// </summary>
	public class LayersCollection : ArrayList 
	{
		public LayersCollection() : base(3)
		{
			// Objects more specific to the background colour drawing like the grid need to know about any change in it so the background
			// layer should raise an event when scaled giving other objects a chance to react.
			this.Add(new BackgroundLayer());

			// The axis layer has static pixel data so need to know about background scaling
			this.Add(new AxisLayer());

			this.Add(new TextLayer());

			// Bind the events
			this.Background.LayerScaled += new LayerScaledHandler(Axis.OnBackgroundScaled);
			this.Background.LayerScaled += new LayerScaledHandler(Text.OnBackgroundScaled);
		}

		internal Layer this[string layerName]
		{
			get 
			{
				foreach (Layer ly in this) 
				{
					if (ly.Name == layerName) return ly;
				}

				return null;
			}
			set 
			{
				for (int i = 0; i < this.Count; i++) 
				{
					if ((this[i] as Layer).Name == layerName) 
					{
						this[i] = value;
						return;
					}
				}

				// A new layer is tied to background scaling and goes just before the last one,
				// e.g. with 3 layers at index 2.
				this.Background.LayerScaled += new LayerScaledHandler(value.OnBackgroundScaled);

				// With 3 layers a new one lands after the axis layer, just before the text
				// layer.
				this.Insert(this.Count - 1, value);
			}
		}
						
		internal BackgroundLayer Background
		{
			get { return this[0] as BackgroundLayer; }
			set { this[0] = value; }
		}

		internal AxisLayer Axis
		{
			get { return this[1] as AxisLayer; }
			set { this[1] = value; }
		}

		internal TextLayer Text
		{
			get { return this[Count - 1] as TextLayer; }
			set { this[Count - 1] = value; }
		}
	}
}
