using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A shipment (panes/shipments/viewShipmentPane.aspx): created for a site and updated; its
	/// serial numbers uploaded from a file (RmaTabCommon.ParseUploadFile), committed as shipped.
	/// </summary>
	public class ViewShipmentPane : RmaTabCommon
	{
		protected Panel pnlElements;
		protected BtDropDownList ddlOrganisation;
		protected BtDropDownList ddlCustomer;
		protected BtDropDownList ddlElement;
		protected BtDropDownList ddlProductCode;
		protected BtTextBox txtSerialNumbers;
		protected HtmlInputFile txtElementLoad;
		protected BtDataGrid grdPending;
		protected BtDataGrid grdShipped;

		protected override bool PageLoad_Read()
		{
			LoadShipment();
			pnlElements.Visible = Mode.DbKeys.GenericId > 0;
			if (pnlElements.Visible)
			{
				ddlElement.PopulateKey();
				ddlProductCode.PopulateKey();
				RmaDatabase db = new RmaDatabase();
				DataView pending = db.GetShipmentElements(CurrentLogin, Mode.DbKeys.GenericId, 0).Tables[0].DefaultView;
				pending.RowFilter = "SHIPMENT_ID = " + Mode.DbKeys.GenericId;
				grdPending.DataSource = pending;
				grdPending.DataBind();
				DataView shipped = db.GetShippedElements(CurrentLogin, Mode.DbKeys.GenericId, 0).Tables[0].DefaultView;
				shipped.RowFilter = "SHIPMENT_ID = " + Mode.DbKeys.GenericId;
				grdShipped.DataSource = shipped;
				grdShipped.DataBind();
			}
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			pnlElements.Visible = false;
			// the organisation and site post back when chosen: its sites are offered, Apply enabled
			ddlOrganisation.AutoPostBack = ddlCustomer.AutoPostBack = true;
			return true;
		}

		protected override bool PageLoad_Update()
		{
			LoadShipment();
			pnlElements.Visible = false;
			return true;
		}

		void LoadShipment()
		{
			if (Mode.DbKeys.GenericId == 0)
				return;
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetIndividualShipment(CurrentLogin, 0, 0, Mode.DbKeys.GenericId);
			if (reader.Read())
			{
				LoadPageFromDatabase(reader);
				Mode.DbKeys.Organisation = Convert.ToInt32(reader["CLIENT_ID"]);
				Mode.DbKeys.Customer = Convert.ToInt32(reader["SITE_ID"]);
			}
			reader.Close();
			db.CloseDatabase();
		}

		protected override bool Command_ConfirmInsert()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.InsertShipment(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer);
			spb.AddINParameter("PO_ID", DbType.Int32).Value = GetTextBoxCharAsInt("txtPoId", 0);
			spb.AddINParameter("REFERENCE", DbType.String).Value = GetTextBoxChar("txtReference");
			IDataParameter newId = spb.AddOUTParameter("NEW_ID", DbType.Int32);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			Mode.DbKeys.GenericId = Convert.ToInt32(newId.Value);
			RefreshPage();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.UpdateShipment(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer, Mode.DbKeys.GenericId);
			spb.AddINParameter("PO_ID", DbType.Int32).Value = GetTextBoxCharAsInt("txtPoId", 0);
			spb.AddINParameter("REFERENCE", DbType.String).Value = GetTextBoxChar("txtReference");
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}

		/// <summary>The posted file's serial numbers become pending elements of this shipment.</summary>
		protected void btnUploadSerials_Click(object sender, EventArgs e)
		{
			if (ParseUploadFile(txtSerialNumbers, ddlElement, ddlProductCode, txtElementLoad) == 0)
				return;
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			int upload = db.NewUpload(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer, Mode.DbKeys.GenericId, "SHIPMENT");
			db.CloseDatabase();
			if (upload != 0 && new RmaDatabase().BulkInsertShipmentElements(CurrentLogin, txtSerialNumbers, Mode.DbKeys.GenericId, upload, ddlElement.SelectedValueAsInt(), ddlProductCode.SelectedValueAsInt()))
				txtSerialNumbers.Text = "";
		}

		/// <summary>The uploads pending for this shipment are committed as shipped.</summary>
		protected void btnCommitPending_Click(object sender, EventArgs e)
		{
			DataView pending = new RmaDatabase().GetShipmentElements(CurrentLogin, Mode.DbKeys.GenericId, 0).Tables[0].DefaultView;
			pending.RowFilter = "SHIPMENT_ID = " + Mode.DbKeys.GenericId;
			foreach (DataRow upload in pending.ToTable(true, "UPLOAD_ID").Rows)
			{
				RmaDatabase db = new RmaDatabase();
				db.OpenDatabase();
				db.CommitPendingUpload(CurrentLogin, (int)upload["UPLOAD_ID"]);
				db.CloseDatabase();
			}
		}
	}
}
