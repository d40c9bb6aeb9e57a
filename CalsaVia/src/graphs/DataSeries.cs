using System;
using System.Collections;
using System.Web.UI;
using System.Xml;

namespace CalsaVia.graphs
{
	/// <summary>
	/// A named series of DataPoints. DataBind reads one point per item of the DataSource (a DataView or
	/// any other IList) from the fields named by DataXField, DataYField and DataLegendField.
	/// </summary>
	public class DataSeries
	{
		private string legend;
		private object dataSource;
		private string dataXField = "X";
		private string dataYField = "Y";
		private string dataLegendField;
		private ArrayList data = new ArrayList();

		public DataSeries(string legend)
		{
			this.legend = legend;
		}

		public object DataSource
		{
			get { return this.dataSource; }
			set { this.dataSource = value; }
		}

		/// <summary>
		/// Field giving each point's X; "X" unless set.
		/// </summary>
		public string DataXField
		{
			get { return this.dataXField; }
			set { this.dataXField = value; }
		}

		/// <summary>
		/// Field giving each point's Y; "Y" unless set.
		/// </summary>
		public string DataYField
		{
			get { return this.dataYField; }
			set { this.dataYField = value; }
		}

		/// <summary>
		/// Field giving each point's legend; while unset or empty the points get an empty legend.
		/// </summary>
		public string DataLegendField
		{
			get { return this.dataLegendField; }
			set { this.dataLegendField = value; }
		}

		/// <summary>
		/// The DataPoints made by the last DataBind.
		/// </summary>
		public IList Data
		{
			get { return this.data; }
		}

		/// <summary>
		/// Replaces Data with one point per item of the DataSource, X and Y rounded to whole numbers. A
		/// source that is not an IList leaves Data empty.
		/// </summary>
		public void DataBind()
		{
			this.data.Clear();

			IList list = this.dataSource as IList;

			if (list == null) return;

			foreach (object item in list)
			{
				string pointLegend = String.Empty;

				if (this.dataLegendField != null && this.dataLegendField != String.Empty)
					pointLegend = Convert.ToString(DataBinder.Eval(item, this.dataLegendField));

				this.data.Add(new DataPoint(Convert.ToInt32(DataBinder.Eval(item, this.dataXField)),
					Convert.ToInt32(DataBinder.Eval(item, this.dataYField)), pointLegend));
			}
		}

		/// <summary>
		/// Writes the series as a DataSeries element with its number and legend; the points are added
		/// to it by the caller.
		/// </summary>
		public XmlElement ToXml(int index, XmlDocument doc)
		{
			XmlElement series = doc.CreateElement("DataSeries");

			series.SetAttribute("Index", Convert.ToString(index));
			series.SetAttribute("Legend", this.legend);

			return series;
		}
	}
}
