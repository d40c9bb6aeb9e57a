using System;
using System.Data;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The Shipments tab's pane (panes/shipments/shipmentsPane.aspx): the shipments, sent ones
	/// marked by BtShipmentGrid, and the serial-number uploads.
	/// </summary>
	public class ShipmentsPane : ShipmentsTabCommon
	{
		protected BtShipmentGrid grdShipments;
		protected BtDataGrid grdUploads;

		protected override bool PageLoad_Read()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetAllShipmentsList(CurrentLogin, 0, 0);
			grdShipments.DataSource = reader;
			grdShipments.DataBind();
			reader.Close();
			reader = db.GetUploadList(CurrentLogin, "", 0, 0);
			grdUploads.DataSource = reader;
			grdUploads.DataBind();
			reader.Close();
			db.CloseDatabase();
			return true;
		}
	}
}
