// Stand-in for the TeeChart renderer: the chart, its settings and its PNG export, drawn
// simply with System.Drawing (a bar or a line per point) from the series' data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// Only None is defined in this stub, while the library's BevelStyles also has lowered and
    /// raised bevels.
    /// </summary>
    public enum BevelStyles { None }
}

namespace Steema.TeeChart
{
    public class ChartPart
    {
        public bool Visible = true;
    }

    public class ChartTitle : ChartPart
    {
        public string Text = "";
    }

    public class ChartAxis
    {
        public double Increment;
    }

    public class ChartAxes : ChartPart
    {
        public ChartAxis Left = new ChartAxis();
    }

    public class ChartBevel
    {
        public int Width;
        public Steema.TeeChart.Drawing.BevelStyles Inner;
        public Steema.TeeChart.Drawing.BevelStyles Outer;
    }

    public class ChartPanel : ChartPart
    {
        /// <summary>
        /// Panel.Color and Bevel are never read when drawing in this stub: the image is always
        /// cleared to white and no bevel is drawn, whereas TeeChart fills the panel with its
        /// colour.
        /// </summary>
        public System.Drawing.Color Color = System.Drawing.Color.White;
        public int MarginTop;
        public int MarginBottom;
        public int MarginLeft;
        public int MarginRight;
        public ChartBevel Bevel = new ChartBevel();
    }

    public class ChartAspect
    {
        /// <summary>
        /// View3D, Height3D and Chart3DPercent are never read when drawing in this stub, so the
        /// chart is always drawn flat, whereas TeeChart draws in 3D when View3D is set.
        /// </summary>
        public bool View3D;
        public int Height3D;
        public int Chart3DPercent;
        public SmoothingMode SmoothingMode = SmoothingMode.Default;
    }

    public class ChartPngExport
    {
        private readonly Chart chart;

        internal ChartPngExport(Chart chart)
        {
            this.chart = chart;
        }

        public void Save(Stream stream)
        {
            using (Bitmap image = new Bitmap(chart.Width, chart.Height))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    chart.Draw(g);
                }
                image.Save(stream, ImageFormat.Png);
            }
        }
    }

    public class ChartImageExport
    {
        public ChartPngExport PNG;
    }

    public class ChartExport
    {
        public ChartImageExport Image = new ChartImageExport();
    }

    public class Chart
    {
        private static readonly System.Drawing.Color[] Palette =
        {
            System.Drawing.Color.SteelBlue, System.Drawing.Color.IndianRed, System.Drawing.Color.SeaGreen,
            System.Drawing.Color.Goldenrod, System.Drawing.Color.MediumPurple, System.Drawing.Color.DarkOrange
        };

        public int Width = 400;
        public int Height = 300;
        public List<Series> Series = new List<Series>();
        public ChartPanel Panel = new ChartPanel();
        public ChartAxes Axes = new ChartAxes();
        public ChartPart Legend = new ChartPart();
        public ChartTitle Header = new ChartTitle();
        public ChartPart Walls = new ChartPart();
        public ChartAspect Aspect = new ChartAspect();
        public ChartExport Export = new ChartExport();

        public Chart()
        {
            Export.Image.PNG = new ChartPngExport(this);
        }

        /// <summary>
        /// Draws header, legend, axes and the series onto a white background.
        /// </summary>
        internal void Draw(Graphics g)
        {
            g.SmoothingMode = Aspect.SmoothingMode;
            g.Clear(System.Drawing.Color.White);
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                float lineHeight = font.GetHeight(g);
                RectangleF plot = RectangleF.FromLTRB(Panel.MarginLeft + 4, Panel.MarginTop + 4,
                    Width - Panel.MarginRight - 4, Height - Panel.MarginBottom - 4);

                if (Header.Visible && Header.Text != "")
                {
                    SizeF size = g.MeasureString(Header.Text, font);
                    g.DrawString(Header.Text, font, Brushes.Black, (Width - size.Width) / 2, plot.Top);
                    plot = RectangleF.FromLTRB(plot.Left, plot.Top + lineHeight + 4, plot.Right, plot.Bottom);
                }

                if (Legend.Visible && Series.Count > 0)
                {
                    float legendWidth = 0;
                    foreach (Series s in Series)
                        legendWidth = Math.Max(legendWidth, g.MeasureString(s.Title, font).Width);
                    float left = plot.Right - legendWidth - 14;
                    for (int i = 0; i < Series.Count; i++)
                    {
                        float top = plot.Top + i * (lineHeight + 2);
                        using (Brush b = new SolidBrush(Palette[i % Palette.Length]))
                            g.FillRectangle(b, left, top + 2, 10, lineHeight - 4);
                        g.DrawString(Series[i].Title, font, Brushes.Black, left + 14, top);
                    }
                    plot = RectangleF.FromLTRB(plot.Left, plot.Top, left - 6, plot.Bottom);
                }

                // Value range over all points, always including zero.
                bool horizontal = Series.Count > 0 && Series[0] is HorizBar;
                double vMin = 0, vMax = 0, cMin = double.MaxValue, cMax = double.MinValue;
                int count = 1;
                foreach (Series s in Series)
                {
                    count = Math.Max(count, s.Points.Count);
                    foreach (SeriesPoint p in s.Points)
                    {
                        vMin = Math.Min(vMin, p.Y);
                        vMax = Math.Max(vMax, p.Y);
                        cMin = Math.Min(cMin, p.X);
                        cMax = Math.Max(cMax, p.X);
                    }
                }
                if (vMax == vMin)
                    vMax = vMin + 1;

                double step = Axes.Left.Increment > 0 ? Axes.Left.Increment : 1;
                double[] growth = { 2, 2.5, 2 };
                for (int k = 0; (vMax - vMin) / step > 10; k++)
                    step *= growth[k % 3];

                // Room for the axis labels, then for the marks above the highest point.
                if (Axes.Visible)
                {
                    float labelWidth = g.MeasureString(vMax.ToString("#,##0.###"), font).Width;
                    if (horizontal)
                        plot = RectangleF.FromLTRB(plot.Left + LabelWidth(g, font), plot.Top, plot.Right, plot.Bottom - lineHeight - 2);
                    else
                        plot = RectangleF.FromLTRB(plot.Left + labelWidth + 4, plot.Top, plot.Right, plot.Bottom - lineHeight - 2);
                }
                plot = horizontal
                    ? RectangleF.FromLTRB(plot.Left, plot.Top, plot.Right - MarksWidth(g, font), plot.Bottom)
                    : RectangleF.FromLTRB(plot.Left, plot.Top + lineHeight, plot.Right, plot.Bottom);

                if (Walls.Visible)
                    using (Brush b = new SolidBrush(System.Drawing.Color.FromArgb(245, 245, 245)))
                        g.FillRectangle(b, plot);

                float catLength = horizontal ? plot.Height : plot.Width;
                float catStart = horizontal ? plot.Top : plot.Left;
                float slot = catLength / count;
                Func<double, float> cat = c => catStart + slot / 2 +
                    (cMax > cMin ? (float)((c - cMin) / (cMax - cMin)) * (catLength - slot) : (catLength - slot) / 2);
                Func<double, float> val = v => horizontal
                    ? plot.Left + (float)((v - vMin) / (vMax - vMin)) * plot.Width
                    : plot.Bottom - (float)((v - vMin) / (vMax - vMin)) * plot.Height;

                if (Axes.Visible)
                {
                    for (double v = Math.Ceiling(vMin / step) * step; v <= vMax; v += step)
                    {
                        string text = v.ToString("#,##0.###");
                        SizeF size = g.MeasureString(text, font);
                        float at = val(v);
                        if (horizontal)
                        {
                            g.DrawLine(Pens.LightGray, at, plot.Top, at, plot.Bottom);
                            g.DrawString(text, font, Brushes.Black, at - size.Width / 2, plot.Bottom + 2);
                        }
                        else
                        {
                            g.DrawLine(Pens.LightGray, plot.Left, at, plot.Right, at);
                            g.DrawString(text, font, Brushes.Black, plot.Left - size.Width - 2, at - size.Height / 2);
                        }
                    }
                    if (Series.Count > 0)
                        foreach (SeriesPoint p in Series[0].Points)
                        {
                            SizeF size = g.MeasureString(p.Label, font);
                            if (horizontal)
                                g.DrawString(p.Label, font, Brushes.Black, plot.Left - size.Width - 2, cat(p.X) - size.Height / 2);
                            else
                                g.DrawString(p.Label, font, Brushes.Black, cat(p.X) - size.Width / 2, plot.Bottom + 2);
                        }
                    g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
                    g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                }

                float zero = val(Math.Max(vMin, Math.Min(0, vMax)));
                for (int i = 0; i < Series.Count; i++)
                {
                    Series s = Series[i];
                    List<PointF> line = new List<PointF>();
                    for (int j = 0; j < s.Points.Count; j++)
                    {
                        SeriesPoint p = s.Points[j];
                        System.Drawing.Color color = !p.Color.IsEmpty ? p.Color
                            : Palette[(s.ColorEach ? j : i) % Palette.Length];
                        float c = cat(p.X), v = val(p.Y);
                        Bar bar = s as Bar;
                        if (bar != null)
                        {
                            float thick = slot * bar.SizePercent / 100;
                            RectangleF r = horizontal
                                ? RectangleF.FromLTRB(Math.Min(zero, v), c - thick / 2, Math.Max(zero, v), c + thick / 2)
                                : RectangleF.FromLTRB(c - thick / 2, Math.Min(zero, v), c + thick / 2, Math.Max(zero, v));
                            using (Brush b = new SolidBrush(color))
                                g.FillRectangle(b, r);
                            if (s.Pen.Visible)
                                g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                        }
                        else
                        {
                            line.Add(new PointF(c, v));
                        }
                        if (s.Marks.Visible)
                        {
                            string text = s.MarkText(p);
                            SizeF size = g.MeasureString(text, font);
                            if (horizontal)
                                g.DrawString(text, font, Brushes.Black, Math.Max(zero, v) + 2, c - size.Height / 2);
                            else
                                g.DrawString(text, font, Brushes.Black, c - size.Width / 2, Math.Min(zero, v) - size.Height);
                        }
                    }
                    if (line.Count > 1)
                        using (Pen pen = new Pen(Palette[i % Palette.Length], 2))
                            g.DrawLines(pen, line.ToArray());
                }
            }
        }

        /// <summary>Widest point label of the first series (left of a horizontal chart).</summary>
        private float LabelWidth(Graphics g, Font font)
        {
            float width = 0;
            if (Series.Count > 0)
                foreach (SeriesPoint p in Series[0].Points)
                    width = Math.Max(width, g.MeasureString(p.Label, font).Width);
            return width + 4;
        }

        /// <summary>Widest mark (right of the bars of a horizontal chart).</summary>
        private float MarksWidth(Graphics g, Font font)
        {
            float width = 0;
            foreach (Series s in Series)
                if (s.Marks.Visible)
                    foreach (SeriesPoint p in s.Points)
                        width = Math.Max(width, g.MeasureString(s.MarkText(p), font).Width);
            return width + 4;
        }
    }
}
