using System;
using System.Data;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The RMA tab's pane (panes/rma/rmaPane.aspx): the RMA tickets, the button that raises one,
	/// and the ways to the product codes and warranty contracts.
	/// </summary>
	public class RmaPane : RmaTabCommon
	{
		protected BtDataGrid grdRma;

		protected override bool PageLoad_Read()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetRmaList(CurrentLogin, "", 0, 0);
			grdRma.DataSource = reader;
			grdRma.DataBind();
			reader.Close();
			db.CloseDatabase();
			return true;
		}
	}
}
