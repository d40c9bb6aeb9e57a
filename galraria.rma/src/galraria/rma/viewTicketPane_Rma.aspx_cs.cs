using System;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// An RMA ticket (panes/tickets/viewTicketPane_Rma.aspx, opened by Utils.NewRMAUrl): raised for
	/// a site and updated; its serial numbers uploaded from a file, corrected while pending and
	/// committed as the RMA's elements.
	/// </summary>
	public class ViewTicketPaneRma : RmaTabCommon
	{
		protected Panel pnlElements;
		protected BtDropDownList ddlOrganisation;
		protected BtDropDownList ddlCustomer;
		protected BtDropDownList ddlElement;
		protected BtDropDownList ddlProductCode;
		protected BtTextBox txtSerialNumbers;
		protected HtmlInputFile txtElementLoad;
		protected BtDataGrid grdPending;
		protected BtDataGrid grdElements;

		protected override bool PageLoad_Read()
		{
			LoadRma();
			pnlElements.Visible = Mode.DbKeys.CallId > 0;
			if (pnlElements.Visible)
			{
				ddlElement.PopulateKey();
				ddlProductCode.PopulateKey();
				RmaDatabase db = new RmaDatabase();
				DataView pending = db.GetPendingRmaElements(CurrentLogin, Mode.DbKeys.CallId, 0).Tables[0].DefaultView;
				pending.RowFilter = "RMA_ID = " + Mode.DbKeys.CallId;
				grdPending.DataSource = pending;
				grdPending.DataBind();
				DataView elements = db.GetRmaElements(CurrentLogin, Mode.DbKeys.CallId, 0).Tables[0].DefaultView;
				elements.RowFilter = "RMA_ID = " + Mode.DbKeys.CallId;
				grdElements.DataSource = elements;
				grdElements.DataBind();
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
			LoadRma();
			pnlElements.Visible = false;
			return true;
		}

		void LoadRma()
		{
			if (Mode.DbKeys.CallId == 0)
				return;
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetIndividualRma(CurrentLogin, 0, 0, Mode.DbKeys.CallId);
			if (reader.Read())
			{
				LoadPageFromDatabase(reader);
				Mode.DbKeys.Organisation = Convert.ToInt32(reader["CLIENT_ID"]);
				Mode.DbKeys.Customer = Convert.ToInt32(reader["SITE_ID"]);
			}
			reader.Close();
			db.CloseDatabase();
		}

		void AddTicketFields(IStoredProcedureBuilder spb)
		{
			spb.AddINParameter("SHORT_DESCRIPTION", DbType.String).Value = GetTextBoxChar("txtSummary");
			spb.AddINParameter("FULL_DESCRIPTION", DbType.String).Value = GetTextBoxChar("txtDetail");
			spb.AddINParameter("SERIAL_NUMBERS", DbType.String).Value = GetTextBoxChar("txtSerials");
			spb.AddINParameter("CUST_REF", DbType.String).Value = GetTextBoxChar("txtCustRef");
		}

		protected override bool Command_ConfirmInsert()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.InsertRmaTicket(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer, CurrentLogin.PersonId);
			AddTicketFields(spb);
			IDataParameter newId = spb.AddOUTParameter("NEW_ID", DbType.Int32);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			Mode.DbKeys.CallId = Convert.ToInt32(newId.Value);
			RefreshPage();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.UpdateRmaTicket(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer, CurrentLogin.PersonId, Mode.DbKeys.CallId);
			AddTicketFields(spb);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}

		/// <summary>The posted file's serial numbers become pending elements of this RMA.</summary>
		protected void btnUploadSerials_Click(object sender, EventArgs e)
		{
			if (ParseUploadFile(txtSerialNumbers, ddlElement, ddlProductCode, txtElementLoad) == 0)
				return;
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			int upload = db.NewUpload(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer, 0, "RMA");
			db.CloseDatabase();
			if (upload != 0 && new RmaDatabase().BulkInsertRmaElements(CurrentLogin, txtSerialNumbers, Mode.DbKeys.CallId, upload, ddlElement.SelectedValueAsInt(), ddlProductCode.SelectedValueAsInt()))
				txtSerialNumbers.Text = "";
		}

		/// <summary>The pending serial numbers take the values of the list.</summary>
		protected void btnCorrectPending_Click(object sender, EventArgs e)
		{
			foreach (DataGridItem item in grdPending.Items)
			{
				TextBox serial = (TextBox)item.FindControl("txtPendingSerial");
				RmaDatabase db = new RmaDatabase();
				db.OpenDatabase();
				db.UpdatePendingSerialnumber(CurrentLogin, (int)grdPending.DataKeys[item.ItemIndex], serial.Text);
				db.CloseDatabase();
			}
		}

		/// <summary>The uploads pending for this RMA are committed as its elements.</summary>
		protected void btnCommitPending_Click(object sender, EventArgs e)
		{
			DataView pending = new RmaDatabase().GetPendingRmaElements(CurrentLogin, Mode.DbKeys.CallId, 0).Tables[0].DefaultView;
			pending.RowFilter = "RMA_ID = " + Mode.DbKeys.CallId;
			foreach (DataRow upload in pending.ToTable(true, "UPLOAD_ID").Rows)
			{
				RmaDatabase db = new RmaDatabase();
				db.OpenDatabase();
				db.CommitPendingRmaUpload(CurrentLogin, (int)upload["UPLOAD_ID"], Mode.DbKeys.CallId);
				db.CloseDatabase();
			}
		}
	}
}
