using System;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Sent by the background layer when it is drawn at a new size; the new size is the sender's Size.
	/// </summary>
	public class LayerScaledEvent : EventArgs
	{
	}
}
