// Stand-in for the TeeChart renderer: series types. Points come from the bound DataView,
// read through XValues/YValues.DataMember and LabelMember.
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace Steema.TeeChart.Styles
{
    public enum MarksStyles { Value, LabelValue }

    public enum BarStyles { Rectangle }

    public class ValueList
    {
        public string DataMember = "";
    }

    public class SeriesMarks
    {
        public MarksStyles Style = MarksStyles.Value;
        public bool Visible = true;
    }

    public class SeriesPen
    {
        public bool Visible = true;
    }

    public class SeriesPoint
    {
        internal double X;
        internal double Y;
        internal string Label;
        public System.Drawing.Color Color = System.Drawing.Color.Empty;
    }

    public abstract class Series
    {
        /// <summary>
        /// Only a DataView is read as a data source in this stub; any other object, such as a
        /// DataTable, gives no points, whereas TeeChart also binds tables and other sources.
        /// </summary>
        private object dataSource;
        private List<SeriesPoint> points = new List<SeriesPoint>();
        private bool loaded;

        public ValueList XValues = new ValueList();
        public ValueList YValues = new ValueList();
        public string LabelMember = "";
        public string Title = "";
        public SeriesMarks Marks = new SeriesMarks();
        public SeriesPen Pen = new SeriesPen();
        public bool ColorEach;
        public string ValueFormat = "#,##0.###";

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; loaded = false; }
        }

        public SeriesPoint this[int index]
        {
            get { return Points[index]; }
        }

        /// <summary>
        /// The points, read from the DataView once on first use after DataSource is set.
        /// </summary>
        internal List<SeriesPoint> Points
        {
            get
            {
                DataView view = dataSource as DataView;
                if (!loaded && view != null)
                {
                    points = new List<SeriesPoint>();
                    for (int i = 0; i < view.Count; i++)
                    {
                        DataRowView row = view[i];
                        SeriesPoint p = new SeriesPoint();
                        p.X = string.IsNullOrEmpty(XValues.DataMember) ? i : ToDouble(row[XValues.DataMember]);
                        p.Y = ToDouble(row[YValues.DataMember]);
                        p.Label = string.IsNullOrEmpty(LabelMember) ? "" : System.Convert.ToString(row[LabelMember]);
                        points.Add(p);
                    }
                    loaded = true;
                }
                return points;
            }
        }

        internal string MarkText(SeriesPoint p)
        {
            string value = p.Y.ToString(ValueFormat);
            return Marks.Style == MarksStyles.LabelValue ? p.Label + " " + value : value;
        }

        private static double ToDouble(object value)
        {
            if (value == null || value is System.DBNull)
                return 0;
            if (value is System.DateTime)
                return ((System.DateTime)value).ToOADate();
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A line through the points.</summary>
    public class Line : Series
    {
    }

    /// <summary>A vertical bar per point.</summary>
    public class Bar : Series
    {
        internal int SizePercent = 70;
        /// <summary>
        /// BarStyle, Dark3D and SideMargins are never read when drawing in this stub, so bars are
        /// always flat rectangles.
        /// </summary>
        public BarStyles BarStyle = BarStyles.Rectangle;
        public bool Dark3D;
        public bool SideMargins = true;
    }

    /// <summary>A horizontal bar per point: X places the bar, Y is its length.</summary>
    public class HorizBar : Bar
    {
        public int BarHeightPercent
        {
            get { return SizePercent; }
            set { SizePercent = value; }
        }
    }
}
