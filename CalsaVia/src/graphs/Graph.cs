/*
 * Abstract base for graph types, itself a MemoryStream, holding a layer collection and a title;
 * Create is the factory that picks the concrete type.
 */
using System.IO;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Abstract base class for a graph
	/// </summary>
	public abstract class Graph : MemoryStream
	{
		public enum GraphType 
		{
			Histogram,
			PieChart,
		}

		protected Graph(int width, int height)
		{
			this.myLayers = new LayersCollection();
		}

		/// <summary>
		/// Histogram and PieChart map to their private subclasses; any other enum value also gets a
		/// Histogram.
		/// </summary>
		public static Graph Create(GraphType t, int width, int height) 
		{
			switch(t)
			{
				case GraphType.Histogram:
					return new Histogram(width, height);

				case GraphType.PieChart:
					return new PieChart(width, height);
			}

			return new Histogram(width, height);
		}

		internal Layer BackGroundLayer
		{
			// Index 0 is the background layer, which LayersCollection's constructor always adds
			// first.
			get { return this.myLayers[0] as Layer; }
		}

		internal LayersCollection Layers
		{
			get { return this.myLayers; }
		}

		public GraphTitle Title 
		{
			get { return this.title; }
			set { this.title = value; }
		}

		#region Histogram type
		private class Histogram : Graph 
		{
			public Histogram(int width, int height) : base(width, height) {	}
		}
		#endregion

		#region PieChart type
		private class PieChart : Graph 
		{
			public PieChart(int width, int height) : base(width, height) { }

		}
		#endregion

		#region Private members
		private LayersCollection myLayers;
		#endregion
		
		private GraphTitle title;
	}

}
