using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// Warranty contracts of an organisation for an element (panes/rma/viewElementContractPane.aspx):
	/// a new contract with its warranty period, the contracts of the organisation, and the one
	/// chosen from them (contractId) read and updated.
	/// </summary>
	public class ViewElementContractPane : RmaTabCommon
	{
		protected BtDropDownList ddlOrganisation;
		protected BtDropDownList ddlElement;
		protected BtDropDownList ddlWaranteePeriod;
		protected BtDataGrid grdContracts;

		// the contract chosen from the list (a postback keeps it in the address)
		int ContractId
		{
			get { return Utils.ToInt(Request.QueryString["contractId"]); }
		}

		protected override bool PageLoad_Read()
		{
			ddlElement.PopulateKey();
			ddlWaranteePeriod.PopulateKey();
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader;
			if (ContractId != 0)
			{
				reader = db.GetIndividualContract(CurrentLogin, 0, ContractId, 0);
				if (reader.Read())
				{
					LoadPageFromDatabase(reader);
					Mode.DbKeys.Organisation = Convert.ToInt32(reader["CLIENT_ID"]);
				}
				reader.Close();
			}
			reader = db.GetContractList(CurrentLogin, "", Mode.DbKeys.Organisation, 0);
			grdContracts.DataSource = reader;
			grdContracts.DataBind();
			reader.Close();
			db.CloseDatabase();
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			// the organisation posts back when chosen, so Apply is enabled
			ddlOrganisation.AutoPostBack = true;
			return PageLoad_Read();
		}

		protected override bool PageLoad_Update()
		{
			return PageLoad_Read();
		}

		void AddFields(IStoredProcedureBuilder spb)
		{
			spb.AddINParameter("CONTRACT_NAME", DbType.String).Value = GetTextBoxChar("txtContractName");
			spb.AddINParameter("WARRANTEE_MONTHS", DbType.Int32).Value = GetDDlSelectionAsInt("ddlWaranteePeriod");
		}

		protected override bool Command_ConfirmInsert()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.InsertContract(CurrentLogin, Mode.DbKeys.Organisation);
			spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = GetDDlSelectionAsInt("ddlElement");
			AddFields(spb);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.UpdateContract(CurrentLogin, Mode.DbKeys.Organisation, GetDDlSelectionAsInt("ddlElement"), ContractId);
			AddFields(spb);
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}
	}
}
