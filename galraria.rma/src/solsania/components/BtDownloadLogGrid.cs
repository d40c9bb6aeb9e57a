/*
 * BtDataGrid preset for the download log: columns are declared explicitly, the header and rows get
 * fixed CSS classes, and paging restarts at the first page on every load.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Grid for the download log.
	/// </summary>
	[ToolboxData("<{0}:BtDownloadLogGrid runat=server></{0}:BtDownloadLogGrid>")]
	[DefaultProperty("Text")] 
	public class BtDownloadLogGrid : BtDataGrid
	{
		public BtDownloadLogGrid()
		{
			AutoGenerateColumns = false;
			HeaderStyle.CssClass = "listTableHeader";
			ItemStyle.CssClass = "listTableRow";	
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Set after base.OnLoad on every request, including postbacks, so the grid binds from
			// page 0 unless the index is changed later in the page cycle.
			CurrentPageIndex = 0;
		}

		protected override void OnItemDataBound(DataGridItemEventArgs e)
		{
			base.OnItemDataBound(e);
		
			// No branch changes anything; per-item work comes only from the base class.
			switch(e.Item.ItemType)
			{
				case ListItemType.Header:
					break ;

				case ListItemType.Separator:
					break ;

				case ListItemType.Footer:
					break;
			}			
		}
	}
}
