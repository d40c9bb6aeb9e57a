using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A service element of an organisation (panes/configuration/viewServElemsPane.aspx): read,
	/// insert, update; the organisation is the key drop-down ddlOrganisation.
	/// </summary>
	public class ViewServElemsPane : ConfigTabCommon
	{
		protected override bool PageLoad_Read()
		{
			if (!IsPostBack)
			{
				UserDatabase db = new UserDatabase();
				db.OpenDatabase();
				IDataReader r = db.GetIndividualServElem(CurrentLogin, Mode.DbKeys.Organisation, QueryKey("servElem"));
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
			AddField(cmd, "txtServElemName");
			AddField(cmd, "ddlStatus");
			AddField(cmd, "txtDescription");
			AddField(cmd, "txtMemory");
			AddField(cmd, "txtOperatingSystem");
		}

		bool Validate()
		{
			if (GetTextBoxChar("txtServElemName").Trim() == "")
				RecordError("txtServElemName", "NameRequired");
			return !IsError();
		}

		void Refresh(int servElem)
		{
			Mode.DbKeys.ServElem = servElem;
			RefreshPage();
		}

		protected override bool Command_ConfirmInsert()
		{
			if (!Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.InsertServElem(CurrentLogin, Mode.DbKeys.Organisation);
			AddFields(cmd);
			IDataParameter newId = cmd.AddOUTParameter("NEW_ID", DbType.Int32);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Refresh(Convert.ToInt32(newId.Value));
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			if (!Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.UpdateServElem(CurrentLogin, Mode.DbKeys.Organisation, QueryKey("servElem"));
			AddFields(cmd);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Refresh(QueryKey("servElem"));
			return true;
		}
	}
}
