using System;

namespace CalsaVia.graphs
{
	/// <summary>
	/// Tells an ItemDataBound handler which part of the chart has just been bound (ItemType) and hands
	/// that part over (Item).
	/// </summary>
	public class FlashGraphDataItemEventArgs : EventArgs
	{
		/// <summary>
		/// The part of the chart an event is about. DataSource is never sent by FlashGraphControl.
		/// </summary>
		public enum DataItem
		{
			DataPoint,
			DataSeries,
			ChartObject,
			DataSource,
			Title,
			XAxis,
			YAxis,
		}

		private DataItem itemType;
		private object item;

		public FlashGraphDataItemEventArgs(DataPoint point) : this(DataItem.DataPoint, point) { }

		public FlashGraphDataItemEventArgs(DataSeries series) : this(DataItem.DataSeries, series) { }

		public FlashGraphDataItemEventArgs(FlashGraphControl chart) : this(DataItem.ChartObject, chart) { }

		public FlashGraphDataItemEventArgs(FlashGraphControl.GraphTitle title) : this(DataItem.Title, title) { }

		public FlashGraphDataItemEventArgs(FlashGraphControl.GraphAxis axis)
			: this(axis.Axis == FlashGraphControl.GraphAxis.AxisType.XAxis ? DataItem.XAxis : DataItem.YAxis, axis) { }

		private FlashGraphDataItemEventArgs(DataItem type, object item)
		{
			this.itemType = type;
			this.item = item;
		}

		public DataItem ItemType
		{
			get { return this.itemType; }
		}

		public object Item
		{
			get { return this.item; }
		}
	}
}
