using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A support contract (panes/configuration/viewContractPane.aspx): read, insert, update.
	/// </summary>
	public class ViewContractPane : ConfigTabCommon
	{
		protected override bool PageLoad_Read()
		{
			if (!IsPostBack)
			{
				UserDatabase db = new UserDatabase();
				db.OpenDatabase();
				IDataReader r = db.GetIndividualContract(CurrentLogin, QueryKey("contractId"));
				if (r.Read())
					LoadPageFromDatabase(r);
				r.Close();
				db.CloseDatabase();
			}
			return true;
		}

		protected override bool PageLoad_Update()
		{
			return PageLoad_Read();
		}

		void AddFields(IStoredProcedureBuilder cmd)
		{
			AddField(cmd, "txtContractName");
			AddField(cmd, "txtDescription");
			AddField(cmd, "ddlStatus");
		}

		bool Validate()
		{
			if (GetTextBoxChar("txtContractName").Trim() == "")
				RecordError("txtContractName", "NameRequired");
			return !IsError();
		}

		protected override bool Command_ConfirmInsert()
		{
			if (!Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.InsertContract(CurrentLogin);
			AddFields(cmd);
			IDataParameter newId = cmd.AddOUTParameter("NEW_ID", DbType.Int32);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Mode.DbKeys.Contract = Convert.ToInt32(newId.Value);
			RefreshPage();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			if (!Validate())
				return false;
			Mode.DbKeys.Contract = QueryKey("contractId");
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.UpdateContract(CurrentLogin, Mode.DbKeys.Contract);
			AddFields(cmd);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			RefreshPage();
			return true;
		}
	}
}
