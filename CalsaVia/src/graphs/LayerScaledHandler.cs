namespace CalsaVia.graphs
{
	/// <summary>
	/// Handler for the background layer's LayerScaled event; LayersCollection binds the other layers'
	/// OnBackgroundScaled to it.
	/// </summary>
	internal delegate void LayerScaledHandler(Layer sender, LayerScaledEvent arg);
}
