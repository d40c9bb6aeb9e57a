/*
 * Renders a Flash chart whose movie and data are served back from the same page URL. DataBind
 * turns DataSource rows, objects or nested lists into DataSeries and raises ItemDataBound for each
 * point, each series, then the control, title and both axes. Render writes OBJECT/EMBED markup
 * pointing at flash= and image=<hash code> queries. It then fills the embedded barChart2D.xml
 * template with series, points and axis settings and keeps it in Session under that hash code.
 * When the player requests those URLs, OnInit answers with the stored XML or the embedded .swf and
 * ends the response.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Web;


namespace CalsaVia.graphs
{
	public delegate void FlashGraphDataEventHandler(object sender, FlashGraphDataItemEventArgs arg);

	/// <summary>
	/// The member name picks the movie: PathToChart appends ".swf", so VerticalBarChart2D requests
	/// the embedded resource CalsaVia.graphs.VerticalBarChart2D.swf.
	/// </summary>
	public enum GraphMode
	{
		VerticalBarChart2D,
		HorizontalBarChart2D,
		CSFC,
	}

	/// <summary>
	/// Inner markup of the control is parsed into the DataSeries property, so series can be
	/// declared in the page.
	/// </summary>
	[ParseChildren(true, "DataSeries")]
	public class FlashGraphControl : WebControl
	{
		/// <summary>
		/// Null means the control binds to its own dataSeries list; see the DataSource getter.
		/// </summary>
		private object dataSource;
		private string dataLegendField;
		private GraphMode graphMode;

		public event FlashGraphDataEventHandler ItemDataBound;

		private Color bgColour = Color.DarkGray;
		private Color keyColour = Color.Black;
		private GraphTitle title = new GraphTitle();
		private GraphAxis xAxis = new GraphAxis(GraphAxis.AxisType.XAxis);
		private GraphAxis yAxis = new GraphAxis(GraphAxis.AxisType.YAxis);
		/// <summary>
		/// Holds DataSeries entries after DataBind or from page markup; Render and
		/// CreateChildControls accept nothing else in it.
		/// </summary>
		private ArrayList dataSeries = new ArrayList();

		/// <summary>
		/// Starts at 1×1 pixels; Render accepts only pixel units and scales the movie against
		/// 400×300.
		/// </summary>
		public FlashGraphControl() 
		{
			this.Width = (Unit) 1;
			this.Height = (Unit) 1;
		}

		public GraphMode GraphMode
		{
			get { return this.graphMode;  }
			set { this.graphMode = value; }
		}

		public Color BackgroundColor
		{
			get	{ return this.bgColour;	}
			set { this.bgColour = value; }
		}

		/// <summary>
		/// Read-only; callers change Legend, Visible and Color on the returned object. Inside this
		/// class the nested GraphTitle hides the namespace-level GraphTitle.
		/// </summary>
		public GraphTitle Title
		{
			get { return this.title; }
		}

		public GraphAxis XAxis
		{
			get { return this.xAxis; }
		}

		public GraphAxis YAxis
		{
			get { return this.yAxis; }
		}

		public Color KeyColor
		{
			get { return this.keyColour; }
			set { this.keyColour = value;	}
		}

		public ArrayList DataSeries
		{
			get { return this.dataSeries; }
		}

		/// <summary>
		/// With no source set, the getter returns the internal series list, which DataBind then
		/// sees as unchanged and rebinds in place.
		/// </summary>
		public object DataSource
		{
			get	
			{ 
				if (this.dataSource != null)
					return this.dataSource; 
				else
					return this.dataSeries; 
			}
			set { this.dataSource = value; }
		}

		/// <summary>
		/// Null or empty falls back to "Label"; the value names the column, or public field, read
		/// for each series legend.
		/// </summary>
		public string DataLegendField
		{
			get 
			{
				if (this.dataLegendField != null && this.dataLegendField != String.Empty)
					return this.dataLegendField;
				else
					return "Label";
			}
			set { this.dataLegendField = value; }
		}

		public override void DataBind()
		{
			// An IListSource such as a DataTable is replaced by its list and stays stored as
			// DataSource, so later binds skip this step; a DataTable's rows then arrive as
			// DataRowView.
			if(this.DataSource is IListSource)
				this.DataSource = ((IListSource)this.DataSource).GetList();

			if (this.DataSource != null) 
			{
				// The source must be an IList or IListSource at this point.
				IList dsLocal = this.DataSource as IList;

				// ArrayList.Equals is reference equality, so the series are rebuilt only when
				// DataSource is a different list from the internal one.
				if (!dataSeries.Equals(dsLocal)) 
				{
					dataSeries.Clear();

					DataSeries sr = null;

					for(int i = 0; i < dsLocal.Count; i++) 
					{
						object dsItem = dsLocal[i];

						// A nested list becomes one series whose legend is the DataLegendField
						// text itself (by default the word "Label") and whose points come from
						// that inner list.
						if (dsItem is IList)
						{
							sr = new DataSeries(this.DataLegendField);
							sr.DataSource = (IList) dsItem;
						}
						else if (dsItem is DataRow)
							sr = new DataSeries(Convert.ToString(((DataRow) dsItem)[this.DataLegendField]));
						else if (dsItem is DataRowView)
							sr = new DataSeries(Convert.ToString(((DataRowView) dsItem)[this.DataLegendField]));
						else
						{
							// Other objects need a public field, not a property, named by
							// DataLegendField; otherwise GetField returns null and the bind
							// throws.
							string seriesLegend = Convert.ToString(dsItem.GetType().GetField(this.DataLegendField).GetValue(dsItem));
							sr = new DataSeries(seriesLegend);
						}

						this.dataSeries.Add(sr);
					}
				}
			}

			// Runs over the whole list, whether just rebuilt or filled from markup, rejecting
			// anything that is not a DataSeries before binding it.
			for(int i = 0; i < this.dataSeries.Count; i++)
			{
				if (!(this.dataSeries[i] is DataSeries))
					throw new InvalidCastException("Invalid element in Data (" + this.dataSeries[i].GetType().FullName + ")");

				((DataSeries) this.dataSeries[i]).DataBind();

				// Each point is raised before the series that owns it.
				if (this.ItemDataBound != null) 
				{
					for (int j = 0; j < ((DataSeries) this.dataSeries[i]).Data.Count; j++)
						this.ItemDataBound(this, new FlashGraphDataItemEventArgs((DataPoint) ((DataSeries) this.dataSeries[i]).Data[j]));

					this.ItemDataBound(this, new FlashGraphDataItemEventArgs((DataSeries) this.dataSeries[i]));
				}
			}

			//Invokes child control binding
			base.DataBind();

			// These four events fire after all series and child controls are bound, in the order
			// control, title, X axis, Y axis.
			if (this.ItemDataBound != null) 
			{
				this.ItemDataBound(this, new FlashGraphDataItemEventArgs(this));
				this.ItemDataBound(this, new FlashGraphDataItemEventArgs(this.title));
				this.ItemDataBound(this, new FlashGraphDataItemEventArgs(this.xAxis));
				this.ItemDataBound(this, new FlashGraphDataItemEventArgs(this.yAxis));
			}
		}

		/// <summary>
		/// No child controls are created; this only checks that every series entry is a DataSeries.
		/// </summary>
		protected override void CreateChildControls()
		{
			for(int i = 0; i < this.dataSeries.Count; i ++)
			{
				if (!(this.dataSeries[i] is DataSeries))
					throw new InvalidCastException("DataSeries element expected");
			}
		}

		public string Alignment
		{
			get { return String.Empty; }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// A request carrying image= is the player fetching chart data. It gets the XML stored
			// in Session by an earlier Render, or the bare template if that key is gone, and
			// Response.End stops the rest of the page.
			if (HttpContext.Current.Request.QueryString["image"] != null) 
			{
				XmlDocument doc = HttpContext.Current.Session[HttpContext.Current.Request.QueryString["image"]] as XmlDocument;

				if (doc == null) 
				{
					doc = new XmlDocument();
					using (Stream s = typeof(FlashGraphControl).Assembly.GetManifestResourceStream("CalsaVia.graphs.barChart2D.xml"))
						doc.Load(new XmlTextReader(s));
				}

				HttpContext.Current.Response.ContentType = "text/xml";

				doc.Save(HttpContext.Current.Response.Output);
				HttpContext.Current.Response.End();
			}

			// A flash= request returns the embedded resource named by that query value, e.g.
			// flash=HorizontalBarChart2D.swf reads CalsaVia.graphs.HorizontalBarChart2D.swf.
			if (HttpContext.Current.Request.QueryString["flash"] != null) 
			{
				byte[] buffer;
				using (Stream s = typeof(FlashGraphControl).Assembly.GetManifestResourceStream("CalsaVia.graphs." + HttpContext.Current.Request.QueryString["flash"]))
				{
					buffer = new byte[Convert.ToInt32(s.Length)];
					s.Read(buffer, 0, buffer.Length);
				}

				HttpContext.Current.Response.ContentType = "application/x-shockwave-flash";
				HttpContext.Current.Response.OutputStream.Write(buffer, 0, buffer.Length);
				HttpContext.Current.Response.OutputStream.Flush();
				HttpContext.Current.Response.End();
			}
		}

		/// <summary>
		/// Replaces the whole query with image=&lt;hash code&gt;, e.g. a hash of 12345 gives
		/// ?image=12345; Render stores the XML under the same string, which links the two requests.
		/// </summary>
		private string ImageUrl
		{
			get 
			{
				UriBuilder builder = new UriBuilder(HttpContext.Current.Request.Url);
				builder.Query = "image=" + this.GetHashCode();
				return builder.Uri.ToString();
			}
		}


		protected override void Render(HtmlTextWriter writer)
		{
			// Pixel units are required because the numeric values go straight into the markup and
			// the scale factors.
			if (this.Width.Type != UnitType.Pixel || this.Height.Type != UnitType.Pixel)
				throw new NotSupportedException("FlashGraphControl does not yet support this unit of width/height. Use pixels instead");

			// Scale factors are relative to a 400×300 movie: Width 600 gives xScaleFactor 1.5,
			// Height 300 gives 1. DataPath is URL-encoded because it sits inside the FlashVars
			// query string.
			string flashVars = "DataPath=" + HttpUtility.UrlEncode(this.ImageUrl) + 
				"&xScaleFactor=" + Convert.ToString((Convert.ToInt32(this.Width.Value) != 400) ? Convert.ToSingle(this.Width.Value) / Convert.ToSingle(400) : 1) +
				"&yScaleFactor=" + Convert.ToString((Convert.ToInt32(this.Height.Value) != 300) ? Convert.ToSingle(this.Height.Value) / Convert.ToSingle(300) : 1) +
				"&webWidth=" + this.Width.Value +
				"&webHeight=" + this.Height.Value;

			// Shared format arguments: 0 movie URL, 1 quality, 2 background colour, 3 width, 4
			// height, 5 client ID, 6 empty align, 7 MIME type, 8 FlashVars; the OBJECT tag uses
			// only 3 to 5.
			object [] arguments = 
				new object[] { PathToChart(), "high", ConvertToWebColour("#", this.BackgroundColor), 
								 this.Width, this.Height, this.ClientID, 
								  "", "application/x-shockwave-flash", flashVars };


			writer.Write("<OBJECT classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\" "
					+ "codebase=\"http://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0\""
					+ " Width=\"{3}\" Height=\"{4}\" ID=\"{5}\" Align=\"\" VIEWASTEXT=\"\" SCALE=\"exactFit\">", arguments);

			writer.WriteLine(String.Format("<PARAM NAME=\"{0}\" VALUE=\"{1}\"></PARAM>", "movie", PathToChart()));
			writer.WriteLine(String.Format("<PARAM NAME=\"{0}\" VALUE=\"{1}\"></PARAM>", "quality", "high"));
			writer.WriteLine(String.Format("<PARAM NAME=\"{0}\" VALUE=\"{1}\"></PARAM>", "bgcolor", ConvertToWebColour("#", this.BackgroundColor)));
			writer.WriteLine("<PARAM NAME=\"scale\" VALUE=\"exactFit\"></PARAM>");

			// Color.Transparent has ARGB 0x00FFFFFF, so bgcolor still reads #FFFFFF; the wmode
			// parameter is what asks for transparency.
			if (this.BackgroundColor == System.Drawing.Color.Transparent)
				writer.WriteLine("<PARAM NAME=\"wmode\" VALUE=\"transparent\"></PARAM>");

			writer.WriteLine("<PARAM NAME=\"FlashVars\" VALUE=\"" + flashVars + "\"></PARAM>");

			// The two EMBED branches differ only in the wmode attribute.
			if (this.BackgroundColor == System.Drawing.Color.Transparent)
				writer.WriteLine(String.Format("<EMBED src=\"{0}\" quality=\"{1}\" wmode=\"transparent\""
					+ " bgcolor=\"{2}\" Width=\"{3}\" Height=\"{4}\" Name=\"{5}\" Align=\"{6}\" Type=\"{7}\""
					+ " PLUGINSPACE=\"\""
					+ " FlashVars=\"{8}\"></EMBED>", arguments));
			else
				writer.WriteLine(String.Format("<EMBED src=\"{0}\" quality=\"{1}\""
					+ " bgcolor=\"{2}\" Width=\"{3}\" Height=\"{4}\" Name=\"{5}\" Align=\"{6}\" Type=\"{7}\""
					+ " PLUGINSPACE=\"\""
					+ " FlashVars=\"{8}\"></EMBED>", arguments));

			writer.WriteLine("</OBJECT>");

			// A fresh copy of the template is loaded on each render, so nothing from earlier
			// renders accumulates.
			XmlDocument doc = new XmlDocument();

			using (Stream s = typeof(FlashGraphControl).Assembly.GetManifestResourceStream("CalsaVia.graphs.barChart2D.xml"))
				doc.Load(new XmlTextReader(s));

			// Colours in the XML use the 0x prefix, e.g. DarkGray becomes 0xA9A9A9.
			doc.DocumentElement.SetAttribute("Colour", ConvertToWebColour("0x", this.BackgroundColor));
			doc.DocumentElement.SetAttribute("KeyColour", ConvertToWebColour("0x", this.KeyColor));


			XmlElement dataset = doc.DocumentElement.SelectSingleNode("./DataSet") as XmlElement;

			// Extremes start at 0, so the range always includes zero: X values 3 to 7 give xMin 0
			// and xMax 7.
			int xMax = 0;
			int xMin = 0;
			int yMax = 0;
			int yMin = 0;

			// Series are numbered from 1 in the XML, and each point is appended under its own
			// series element.
			for (int i = 0; i < this.dataSeries.Count; i++)
			{
				DataSeries series = this.dataSeries[i] as DataSeries;

				//Add Data Series
				XmlElement ds = dataset.AppendChild(series.ToXml(i + 1, doc)) as XmlElement;

				foreach (DataPoint point in series.Data)
				{
					xMin = Math.Min(xMin, point.X);
					xMax = Math.Max(xMax, point.X);

					yMin = Math.Min(yMin, point.Y);
					yMax = Math.Max(yMax, point.Y);

					ds.AppendChild(point.ToXml(doc));
				}
			}

			// Only limits not fixed through MinValue or MaxValue are replaced, and this must run
			// before the axes write their XML below.
			this.xAxis.SetAutoCalculatedMinMaxValues(xMin, xMax);
			this.yAxis.SetAutoCalculatedMinMaxValues(yMin, yMax);

			XmlElement title = doc.DocumentElement.SelectSingleNode("./Title") as XmlElement;
			title.SetAttribute("Legend", this.title.Legend);
			title.SetAttribute("Visible", this.title.Visible ? "True" : "False");
			title.SetAttribute("Colour", ConvertToWebColour("0x", this.title.Color ));


			this.xAxis.ToXml(doc);
			this.yAxis.ToXml(doc);

			// Stored after the markup is written; the player's later image= request retrieves it
			// under the same key that ImageUrl used.
			HttpContext.Current.Session[Convert.ToString(this.GetHashCode())] = doc;
		}

		/// <summary>
		/// The mode name is URL-encoded into flash=, which OnInit turns back into a resource name.
		/// </summary>
		private string PathToChart()
		{
			UriBuilder builder = new UriBuilder(HttpContext.Current.Request.Url);
			builder.Query = "flash=" + HttpUtility.UrlEncode(this.graphMode.ToString() + ".swf");
			return builder.Uri.ToString();
		}

		/// <summary>
		/// Drops the alpha byte and pads to six hex digits: Color.Red with prefix "#" gives
		/// #FF0000; a null prefix means "0x".
		/// </summary>
		internal static string ConvertToWebColour(string prefix, Color c)
		{
			return String.Format("{0}{1:X6}", (prefix == null ? "0x" : prefix), (c.ToArgb() & 0x00FFFFFF));
		}

		/// <summary>
		/// The default title is empty, hidden and black; the one-argument constructor makes it
		/// visible.
		/// </summary>
		public class GraphTitle 
		{
			private string legend;
			private bool visible;
			private Color colour;

			public GraphTitle() : this(String.Empty, false, Color.Black) { }

			public GraphTitle(string legend)
				: this(legend, true, Color.Black) { }

			public GraphTitle(string _legend, bool show, Color c) 
			{
				this.legend = _legend;
				this.visible = show;
				this.colour = c;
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

			public bool Visible
			{
				get { return this.visible;}
				set { this.visible = value; }
			}
		}

		/// <summary>
		/// Limits start at 0 with auto-calculation on; setting MinValue or MaxValue fixes that end.
		/// </summary>
		public class GraphAxis 
		{
			private string legend;
			private Color colour;
			private int width;
			private bool visible;
			private int minValue;
			private bool autoCalculateMinValue;
			private int maxValue;
			private bool autoCalculateMaxValue;
			private AxisType axis;
		
			public enum AxisType 
			{
				XAxis = 0, YAxis = 1
			}

			/// <summary>
			/// The default legend is "X Axis" or "Y Axis", in black, with width 1.
			/// </summary>
			public GraphAxis(AxisType _axis) 
				: this(_axis, (_axis == AxisType.XAxis ? "X Axis" : "Y Axis"),Color.Black, 1, true) { }

			public GraphAxis(AxisType _axis, string _legend, Color color, int _width, bool _show) 
			{
				this.axis = _axis;
				this.legend = _legend;
				this.colour = color;
				this.width = _width;
				this.visible = true;

				this.minValue = 0;
				this.autoCalculateMinValue = true;
				this.maxValue = 0;
				this.autoCalculateMaxValue = true;
			}

			public AxisType Axis
			{
				get { return this.axis; }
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

			public int Width
			{
				get { return this.width; }
				set { this.width = value; }
			}

			public bool Visible
			{
				get { return this.visible; }
				set { this.visible = value; }
			}

			public int MinValue
			{
				get
				{	return this.minValue; }
				set
				{ 
					this.minValue = value;
					this.autoCalculateMinValue = false; 
				}
			}

			public int MaxValue
			{
				get
				{	return this.maxValue; }
				set
				{ 
					this.maxValue = value;
					this.autoCalculateMaxValue = false; 
				}
			}

			public void SetAutoCalculatedMinMaxValues(int min, int max)
			{
				if (this.autoCalculateMinValue)
					this.minValue = min;

				if (this.autoCalculateMaxValue)
					this.maxValue = max;
			}


			/// <summary>
			/// Writes into the template's existing Axis element whose Which attribute is "X" or
			/// "Y"; the template must contain both.
			/// </summary>
			public void ToXml(XmlDocument srcDoc) 
			{
				XmlElement axis = srcDoc.DocumentElement.SelectSingleNode(String.Format("./Axis[ @Which = '{0}' ]", (this.axis == AxisType.XAxis ? "X" : "Y"))) as XmlElement;

				axis.SetAttribute("Legend", this.legend);
				axis.SetAttribute("Colour", ConvertToWebColour("0x", this.colour) );
				axis.SetAttribute("Width", Convert.ToString(this.width));
				axis.SetAttribute("Visible", this.visible ? "True" : "False");
				axis.SetAttribute("MinValue", Convert.ToString(this.minValue));
				axis.SetAttribute("MaxValue", Convert.ToString(this.maxValue));
			}
		}
	}
}
