using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// An organisation (panes/configuration/viewOrganisationPane.aspx): read, insert, update.
	/// </summary>
	public class ViewOrganisationPane : ConfigTabCommon
	{
		protected override bool PageLoad_Read()
		{
			if (!IsPostBack)
			{
				UserDatabase db = new UserDatabase();
				db.OpenDatabase();
				IDataReader r = db.GetIndividualOrganisation(CurrentLogin, Mode.DbKeys.Organisation);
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

		bool Validate()
		{
			if (GetTextBoxChar("txtClientName").Trim() == "")
				RecordError("txtClientName", "NameRequired");
			return !IsError();
		}

		protected override bool Command_ConfirmInsert()
		{
			if (!Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.InsertOrganisation(CurrentLogin);
			AddField(cmd, "txtClientName");
			AddField(cmd, "ddlType");
			AddField(cmd, "ddlStatus");
			IDataParameter newId = cmd.AddOUTParameter("NEW_ID", DbType.Int32);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Mode.DbKeys.Organisation = Convert.ToInt32(newId.Value);
			RefreshPage();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			if (!Validate())
				return false;
			Mode.DbKeys.Organisation = QueryKey("organisation");
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.UpdateOrganisation(CurrentLogin, Mode.DbKeys.Organisation);
			AddField(cmd, "txtClientName");
			AddField(cmd, "ddlType");
			AddField(cmd, "ddlStatus");
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			RefreshPage();
			return true;
		}
	}
}
