/*
 * Draws a horizontal bar chart of response times for one call, chosen by CallId. Render builds a
 * ChartAlgorithm from this control, and its Query runs one stored query for that call. Query
 * renumbers each row's X as 1, 2, 3 and so on, puts in a one-row "None" table when the query
 * returns null, and stores the view as Series1 while clearing Series2. Render then makes the chart
 * height proportional to the row count, binds the bars and writes a PNG to the response; if
 * anything throws, it shows NoChart.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Steema.TeeChart.Styles;
using Utils=galraria.rma.Utils;

namespace solsania.components
{
	#region BtChartResponseTimesSingleTT

    [ToolboxData("<{0}:BtChartResponseTimesSingleTT runat=server></{0}:BtChartResponseTimesSingleTT>")]
    [DefaultProperty("Text")]
    public class BtChartResponseTimesSingleTT : BtChartBaseClass
    {
        #region ChartAlgorithm definition
        /// <summary>
        /// Can be built from any of three parent control types; each one only supplies CallId.
        /// </summary>
        public class ChartAlgorithm
        {
            private int callId;
            public ChartAlgorithm(BtChartBaseClass parent)
            {
                callId = parent.CallId;
            }

            public ChartAlgorithm(BtTeeChart parent)
            {
                callId = parent.CallId;
            }

            public ChartAlgorithm(BtTableRowImage parent)
            {
                callId = parent.CallId;
            }

            /// <summary>
            /// Reads the view stored by the last Query in this session.
            /// </summary>
            public DataView Results
            {
                get
                {
                    return ((DataView)(HttpContext.Current.Session["Series1"]));
                }
            }
            
            public void Query()
            {
                TicketDatabase Db = new TicketDatabase();
                Db.OpenDatabase();

                // Only callId comes from the control; the other numeric arguments are fixed at
                // zero.
                DataView ResultsData = Db.ChartGenericGetQueryB(Utils.CurrentLogin, 0, 0, callId, 0, "SDS_GRAPH_RESPONSE_TIMES_SINGLE_TT");

                // X is overwritten with the row's position starting at 1, so three rows get X = 1,
                // 2 and 3 whatever the query returned; setting it through the row view writes into
                // the underlying table.
                int i = 1;
                if (ResultsData != null)
                {
                    foreach (DataRowView rowView in ResultsData)
                    {
                        rowView["X"] = (i++);
                    }
                }

                // Only a null result is replaced; a non-null view with no rows is kept as it is,
                // which gives a chart height of zero.
                if (ResultsData==null)
                {
                    DataTable table = new DataTable();
                    table.Columns.Add("X", typeof(int));
                    // DataTable looks up column names without regard to case when no two columns
                    // differ only by case, so the export button's LABEL lookup still matches this
                    // Label column.
                    table.Columns.Add("Label", typeof(string));
                    table.Columns.Add("Y", typeof(double));
                    DataRow no_data = table.NewRow();
                    no_data["X"]=1;
                    no_data["Label"]="None";
                    no_data["Y"]=0;
                    table.Rows.Add(no_data);

                    ResultsData = new DataView(table);
                }
                
                HttpContext.Current.Session["Series1"] = ResultsData;
                // Clearing Series2 makes the export button write only the Label, X and Y1 columns.
                HttpContext.Current.Session["Series2"] = null;
                Db.CloseDatabase();
            }
        }
        #endregion
        #region Rendering

        protected override void Render(HtmlTextWriter output)
        {
            try
            {
                // Get Data
                ChartAlgorithm w = new ChartAlgorithm(this);
                w.Query();          // gets results

                InitialiseTeechart();
                if (teeChart == null)
                {
                    throw new Exception("TeeChart is null");
                }

                // The axes, walls and panel are hidden below, so only the bars and their marks are
                // drawn.
                tChart1.Aspect.View3D = true;
                tChart1.Aspect.Height3D = 1;
                tChart1.Panel.Color = System.Drawing.Color.FromArgb(242, 255,255);
                tChart1.Panel.Bevel.Width = 5; 
                tChart1.Panel.MarginRight  = 5;
                tChart1.Panel.MarginLeft   = 0;
                tChart1.Panel.MarginTop    = 10;
                tChart1.Panel.MarginBottom = 10;
                tChart1.Axes.Left.Increment=1;
                tChart1.Panel.Bevel.Outer=Steema.TeeChart.Drawing.BevelStyles.None;
                tChart1.Panel.Bevel.Inner=Steema.TeeChart.Drawing.BevelStyles.None;
                tChart1.Axes.Visible=false;
                tChart1.Walls.Visible=false;
                tChart1.Panel.Visible=false;
                // stops erroor of chart being too small for labels
                tChart1.Height = (int)(w.Results.Count * Height.Value) ;
                // Create series
                HorizBar Series = new Steema.TeeChart.Styles.HorizBar();
                // The height set above gives each row Height.Value units: four rows with a
                // Height.Value of 30 make the chart 120 high.
                Series.DataSource = w.Results;
                Series.XValues.DataMember = "X";
                Series.YValues.DataMember = "Y";
                Series.Pen.Visible=false;
                Series.LabelMember = "LABEL";
                // Each mark shows the bar's label with its value, and the value is formatted by
                // ValueFormat below.
                Series.Marks.Style=MarksStyles.LabelValue;
                Series.Marks.Visible=true;
                Series.BarHeightPercent=80;
                Series.SideMargins=false;
                Series.Dark3D=true;
                Series.BarStyle=Steema.TeeChart.Styles.BarStyles.Rectangle; /*Pyramid Ellipse Arrow InvPyramid Cylinder Cone Rectangle*/
                // Each bar is given its own colour instead of one colour for the whole series.
                Series.ColorEach=true;
                // A value of 2.5 is shown as "2.5 Days".
                Series.ValueFormat="0.0 Days";
                tChart1.Series.Add(Series);
                // Series[0] is the bar series just added, because it is the only series this
                // method adds.
                if (S1Name != "") tChart1.Series[0].Title = S1Name;
                tChart1.Legend.Visible = (ShowLegend == "TRUE");

                // Write out
                MemoryStream ms = new MemoryStream();
                tChart1.Header.Visible = false;
                tChart1.Export.Image.PNG.Save(ms);
                HttpContext.Current.Response.ContentType = "Image/PNG";
                HttpContext.Current.Response.OutputStream.Write(ms.ToArray(), 0, (int)ms.Length);
                ms.Close();
            }
            catch
            {
                // Any failure in the query, the setup or the writing shows NoChart instead of the
                // image.
                NoChart(output);
            }
        }
        #endregion
    }
  
    #endregion
}
