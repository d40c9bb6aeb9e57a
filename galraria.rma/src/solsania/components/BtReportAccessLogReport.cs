/*
 * Renders the access log for the current login between StartDate and EndDate as a data grid
 * written directly into the page output. Columns are generated from whatever the database call
 * returns. Any exception, including a null result, replaces the grid with an "ERROR - " message
 * written straight to the response.
 */
using System;
using System.Data;
using System.Web;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.SessionState;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CalsaVia;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Lists the access log for the selected date range
	/// </summary>
	[DefaultProperty("Text"),
	ToolboxData("<{0}:BtReportAccessLogReport runat=server></{0}:BtReportAccessLogReport>")]
	public class BtReportAccessLogReport : BtReportBaseClass
	{
		protected override void Render(HtmlTextWriter output)
		{
			try
			{
				// first define data source from which to draw data
				UserDatabase userDb = new UserDatabase();
				userDb.OpenDatabase();
				DataSet accessLog = userDb.GetAccessLog (Utils.CurrentLogin,
					StartDate,EndDate,0);

				if (accessLog == null)
					throw new Exception ("Access Log Results is null");

				BtReportDataGrid reportResults = new BtReportDataGrid();
				reportResults.DataSource = accessLog;
				// With no DataMember set, the grid binds to the DataSet's first table and creates
				// one column per table column.
				reportResults.AutoGenerateColumns = true;
				reportResults.DataBind();
				// The grid is rendered inside this call instead of being added to Controls, so it
				// takes no part in the page lifecycle or view state.
				reportResults.RenderControl (output);
				userDb.CloseDatabase(); 
			}
			catch (Exception err)
			{
				HttpContext.Current.Response.Write("ERROR - " + err.Message);
			}
			return;
		}
	}
}
