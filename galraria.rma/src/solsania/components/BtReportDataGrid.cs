/*
 * Defines a DataGrid that, each time an item is initialised, sets the grid's font to XX-small, its
 * page size to 30 and turns paging on.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:BtReportDataGrid runat=server></{0}:BtChartBaseClass>")]
	public class BtReportDataGrid :  DataGrid
	{
		protected override void InitializeItem (DataGridItem item, DataGridColumn[] columns)
		{
			base.InitializeItem (item, columns);
			Font.Size = FontUnit.XXSmall; 
			PageSize=30;
			AllowPaging = true ;
		}
	}
}
