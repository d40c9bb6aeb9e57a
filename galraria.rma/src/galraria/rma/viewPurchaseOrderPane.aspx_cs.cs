using System;
using System.Data;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A purchase order (panes/orders/viewPurchaseOrderPane.aspx): created for an organisation,
	/// updated (moved to another organisation), with its items.
	/// </summary>
	public class ViewPurchaseOrderPane : OrdersTabCommon
	{
		protected BtDropDownList ddlOrganisation;
		protected BtDataGrid grdItems;

		protected override bool PageLoad_Read()
		{
			if (Mode.DbKeys.GenericId == 0)
				return true;
			OrdersDatabase db = new OrdersDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetIndividualPurchaseOrder(CurrentLogin, 0, Mode.DbKeys.GenericId);
			if (reader.Read())
			{
				LoadPageFromDatabase(reader);
				Mode.DbKeys.Organisation = Convert.ToInt32(reader["CLIENT_ID"]);
			}
			reader.Close();
			db.CloseDatabase();
			RmaDatabase items = new RmaDatabase();
			items.OpenDatabase();
			reader = items.GetPurchaseOrderItems(CurrentLogin, Mode.DbKeys.GenericId);
			grdItems.DataSource = reader;
			grdItems.DataBind();
			reader.Close();
			items.CloseDatabase();
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			// the organisation posts back when chosen, so Apply is enabled
			ddlOrganisation.AutoPostBack = true;
			return true;
		}

		protected override bool PageLoad_Update()
		{
			return PageLoad_Read();
		}

		protected override bool Command_ConfirmInsert()
		{
			OrdersDatabase db = new OrdersDatabase();
			db.OpenDatabase();
			db.InsertPurchaseOrder(CurrentLogin, Mode.DbKeys.Organisation);
			db.CloseDatabase();
			RefreshPage("ordersPane.aspx");
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			OrdersDatabase db = new OrdersDatabase();
			db.OpenDatabase();
			db.UpdatePurchaseOrder(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.GenericId);
			db.CloseDatabase();
			return true;
		}
	}
}
