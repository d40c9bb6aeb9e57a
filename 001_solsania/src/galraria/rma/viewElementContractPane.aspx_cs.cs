using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// Warranty contracts of an organisation for an element (panes/rma/viewElementContractPane.aspx):
	/// a new contract with its warranty period, and the contracts of the organisation.
	/// </summary>
	public class ViewElementContractPane : RmaTabCommon
	{
		protected BtDropDownList ddlElement;
		protected BtDropDownList ddlWaranteePeriod;
		protected BtDataGrid grdContracts;

		protected override bool PageLoad_Read()
		{
			ddlElement.PopulateKey();
			ddlWaranteePeriod.PopulateKey();
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetContractList(CurrentLogin, "", Mode.DbKeys.Organisation, 0);
			grdContracts.DataSource = reader;
			grdContracts.DataBind();
			reader.Close();
			db.CloseDatabase();
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			return PageLoad_Read();
		}

		protected override bool Command_ConfirmInsert()
		{
			RmaDatabase db = new RmaDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder spb = db.InsertContract(CurrentLogin, Mode.DbKeys.Organisation);
			spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = GetDDlSelectionAsInt("ddlElement");
			spb.AddINParameter("CONTRACT_NAME", DbType.String).Value = GetTextBoxChar("txtContractName");
			spb.AddINParameter("WARRANTEE_MONTHS", DbType.Int32).Value = GetDDlSelectionAsInt("ddlWaranteePeriod");
			db.ExecuteStoredProcedure(spb);
			db.CloseDatabase();
			return true;
		}
	}
}
