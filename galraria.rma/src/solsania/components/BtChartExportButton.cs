/*
 * A button that, when clicked, downloads the chart data held in session as a CSV attachment.
 * OnClick reads the Series1 view and the optional Series2 view that a chart's Query stored, then
 * writes a header row that includes Y2 only when Series2 exists. It writes one line per Series1
 * row with LABEL, X and Y, adding Series2's Y from the same row index while Series2 has rows.
 * Every field passes through CsvField for quoting, and Response.End stops the page so only CSV is
 * sent.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	/// <summary>
	/// Export chart data values
	/// </summary>
    [ToolboxData("<{0}:BtChartExportButton runat=server></{0}:BtChartExportButton>")]
	[DefaultProperty("Text")]
	public class BtChartExportButton: Button
    {
        /// <summary>
        /// Used as the download file name in the Content-Disposition header.
        /// </summary>
        private string _filename="Chart.csv";
        public string FileName
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public PageCommon PageContext
        {
            get
            {
                return (PageCommon)(this.Page.Page);
            }
        }

        /// <summary>
        /// Formats a value as a CSV field, quoting it when it holds a separator, quote or line break.
        /// </summary>
        private static string CsvField(object value)
        {
            string s = value.ToString();
            if (s.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
            {
                // Inner quotes are doubled inside the surrounding quotes, so the value a,"b is
                // written as "a,""b".
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            }
            return s;
        }
        protected override void OnClick(EventArgs e) 
        {
            // Don't forget to call the base so that ant other event is still raised 
            base.OnClick(e); 
            // When no chart has stored Series1 in this session, nothing is written and the page
            // continues normally.
            if (HttpContext.Current.Session["Series1"] != null)
            {
                DataView ds1 = (DataView)HttpContext.Current.Session["Series1"];
                DataView ds2 = (DataView)HttpContext.Current.Session["Series2"];
                HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment; filename=\""+FileName+"\"");
    
                if (ds2==null)
                {
                    HttpContext.Current.Response.Write("Label,X,Y1\r\n");
                }
                else
                {
                    HttpContext.Current.Response.Write("Label,X,Y1,Y2\r\n");
                }
    
                try
                {
                    for(int i=0;i<ds1.Count;i++)
                    {
                        HttpContext.Current.Response.Write(CsvField(ds1[i]["LABEL"]));
                        HttpContext.Current.Response.Write("," + CsvField(ds1[i]["X"]));
                        HttpContext.Current.Response.Write("," + CsvField(ds1[i]["Y"]));
                        // Series2 rows are paired with Series1 rows by index; rows beyond the end
                        // of Series2 get no Y2 field, leaving three fields under a four-column
                        // header.
                        if ((ds2!=null) && (i < ds2.Count))  
                        {
                            HttpContext.Current.Response.Write("," + CsvField(ds2[i]["Y"]));
                        }
                        HttpContext.Current.Response.Write("\r\n");
                    }
                }
                catch (Exception err)
                {
                    // An error partway through is appended as text after the lines already
                    // written, inside the same download.
                    HttpContext.Current.Response.Write("\r\n\r\nError " + err.Message);
                }
                // Ends the response so no page markup follows the CSV.
                HttpContext.Current.Response.End();
            }
        } 

	    protected override void Render(HtmlTextWriter output)
	    {
            // The caption is translated again on each render, which replaces any Text given in
            // markup.
            Text=LanguageLoader.Translate("ExportRawData");
	        CssClass = "Button";
		    base.Render (output);
	    }

	}

}
