/*
 * Draws a graph into a bitmap and writes it out as PNG. Layers start as the background, axis and
 * text layers from LayersCollection, and DataBind appends a data series layer. GenerateGraph
 * appends a pie layer, sizes every layer to the image and renders them in collection order.
 * DataBind therefore has to run before GenerateGraph for the data to be drawn.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace CalsaVia.graphs
{
	public class GraphBuilder
	{
		#region Private members
		/// <summary>
		/// Name of file when saved
		/// </summary>
		private string fileName;
		/// <summary>
		/// If image to be generated
		/// </summary>
		private ImageFormat imageFormat;
		private Bitmap myImage;
		private int width, height;
		private Color bgColour = Color.PaleTurquoise;
		private LayersCollection layers;
		private object myData;
		#endregion

		public GraphBuilder(string name) 
		{
			this.fileName = name;
			this.layers = new LayersCollection();
		}

		public GraphBuilder(string name, ImageFormat imgFmt) 
		{
			this.fileName = name;
			this.imageFormat = imgFmt;
			this.layers = new LayersCollection();
		}

		public GraphBuilder(string name, ImageFormat imgFmt, int w, int h) 
		{
			this.fileName = name;
			this.imageFormat = imgFmt;
			this.width = w;
			this.height = h;
			this.layers = new LayersCollection();
		}

		public Color BackgroundColour
		{
			get { return this.bgColour;	}
			set	{ this.bgColour = value; }
		}

		public int Width
		{
			get { return this.width; }
			set { this.width = value; }
		}

		public int Height
		{
			get { return this.height;	}
			set	{ this.height = value; }
		}

		public object DataSource
		{
			get					{ return this.myData;	}
			set					{ this.myData = value; }
		}

		/// <summary>
		/// A null source is ignored; an IListSource holding a collection of lists, or a null list,
		/// adds no layer.
		/// </summary>
		public void DataBind()
		{
			if (this.myData == null) return;

			IList list = this.myData as IList;

			if (list == null) 
			{
				IListSource source = this.myData as IListSource;

				if (source == null)
				{
					throw new Exception("Data source must support IList or IListSource");
				}

				// A source such as a DataSet exposes lists of lists, which this builder does not
				// draw from.
				if (source.ContainsListCollection) 
				{
					return;
				}

				list = source.GetList();

				if (list == null) 
				{
					return;
				}
			}

			// Adding an extra layer if data source is non null:
			this.layers.Add(new DataSeriesLayer("Data", list));
		}


		public void GenerateGraph(Stream outputStream) 
		{
			MemoryStream ms = null;

			using (Stream imageStream = typeof(GraphBuilder).Assembly.GetManifestResourceStream("CalsaVia.graphs.templateLayer.bmp")) 
			{
				// Load in pixel data
				ms = new MemoryStream(Convert.ToInt32(imageStream.Length));

				byte[] buffer = new byte[imageStream.Length];
				imageStream.Read(buffer, 0, Convert.ToInt32(buffer.Length));
				ms.Write(buffer, 0, buffer.Length);

				ms.Position = 0;
			}

			using (ms) 
			{
				// Create new blank bitmap
				this.myImage = new Bitmap(
					(this.width == 0 ? 200 : this.width) ,(this.height == 0 ? 200 : this.height), PixelFormat.Format24bppRgb);

				Graphics g = Graphics.FromImage(this.myImage);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				g.PageUnit = GraphicsUnit.Pixel;
				g.PageScale = 1.0f;


				System.Drawing.GraphicsUnit myUnits = g.PageUnit;
				// Applied here, so BackgroundColour changes made any time before this call take
				// effect.
				this.layers.Background.Colour = this.bgColour;

				Size containingSize = this.myImage.Size;

				// Add appends, so the pie layer goes after the text layer and any data layer and
				// is drawn last.
				this.layers.Add(new PieChartSeriesLayer("Pie"));

				foreach (Layer ly in this.layers) 
				{
					// Every layer gets the full image size before drawing; the shared unit is
					// passed by reference, so a layer can change it for the layers after it.
					ly.Size = containingSize;
					ly.Render(ref myUnits, this.myImage, g);
				}

				this.myImage.Save(outputStream, ImageFormat.Png);
			}
		}
	}
}
