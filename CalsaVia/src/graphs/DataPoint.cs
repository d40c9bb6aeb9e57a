using System;
using System.Drawing;
using System.Xml;

namespace CalsaVia.graphs
{
	/// <summary>
	/// One value of a DataSeries: whole-number X and Y, a legend, and a colour that stays empty until
	/// it is set.
	/// </summary>
	public class DataPoint
	{
		private int x;
		private int y;
		private string legend;
		private Color colour = Color.Empty;

		internal DataPoint(int x, int y, string legend)
		{
			this.x = x;
			this.y = y;
			this.legend = legend;
		}

		public int X
		{
			get { return this.x; }
		}

		public int Y
		{
			get { return this.y; }
		}

		public string Legend
		{
			get { return this.legend; }
			set { this.legend = value; }
		}

		public Color Color
		{
			get { return this.colour; }
			set { this.colour = value; }
		}

		/// <summary>
		/// Writes the point as a DataPoint element with X, Y and Legend, and Colour only when one was set.
		/// </summary>
		public XmlElement ToXml(XmlDocument doc)
		{
			XmlElement point = doc.CreateElement("DataPoint");

			point.SetAttribute("X", Convert.ToString(this.x));
			point.SetAttribute("Y", Convert.ToString(this.y));
			point.SetAttribute("Legend", this.legend);

			if (!this.colour.IsEmpty)
				point.SetAttribute("Colour", FlashGraphControl.ConvertToWebColour("0x", this.colour));

			return point;
		}
	}
}
