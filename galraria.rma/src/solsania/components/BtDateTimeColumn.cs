/*
 * Bound column that rewrites each data cell's text at PreRender as a short date, with the long
 * date and short time as its tooltip, and shows a question mark when the text does not parse as a
 * date.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace solsania.components
{
	/// <summary>
	/// BtDateTimeColumn
	///
	/// Standard format for datatime column types, added intelligence for exceptional data values
	/// </summary>
	[ToolboxData("<{0}:BtDateTimeColumn runat=server></{0}:BtDateTimeColumn>")]
	[DefaultProperty("Text")]
	public class BtDateTimeColumn : BtBoundColumn
	{

		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			try
			{
				base.InitializeCell (cell, columnIndex, itemType);
				
				Control cellToDataBind=null;
				switch(itemType)
				{
					case ListItemType.Item:
					case ListItemType.AlternatingItem:
						cellToDataBind = cell;
						break;
				}

				// Only item and alternating item cells get the handler; header, footer and other
				// cells stay as the base column made them. Any exception during setup is
				// swallowed.
				if (cellToDataBind != null)
				{
					// set up the event handler
					cell.PreRender += new EventHandler(ItemDataBinding);
				}
			}
			catch
			{}
		}
				
		/// <summary>
		/// Runs at PreRender, after data binding has put the bound value into the cell text, so the
		/// parse sees the final text. Parsing follows the current culture.
		/// </summary>
		private void ItemDataBinding(object sender, EventArgs e)
		{
			TableCell tcell = sender as TableCell;
			
			try
			{
				DateTime dte = DateTime.Parse(tcell.Text);
				tcell.Text = dte.ToShortDateString();
				tcell.ToolTip = dte.ToLongDateString() + " " + dte.ToShortTimeString();
			}
			catch
			{
				// Empty or unparsable text is shown as "?".
				tcell.Text = "?";
			}
		}
		
	}
}
