using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A person (panes/configuration/viewUserPane.aspx): read, insert under a customer, factory or
	/// supporting organisation (Context), update; also the Welcome tab's own profile, which
	/// PageMode lets every user update.
	/// </summary>
	public class ViewUserPane : ConfigTabCommon
	{
		protected override bool PageLoad_Read()
		{
			if (!IsPostBack)
			{
				UserDatabase db = new UserDatabase();
				db.OpenDatabase();
				IDataReader r = db.GetIndividualUser(CurrentLogin, QueryKey("organisation"), 0, QueryKey("person"));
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
			AddField(cmd, "txtUserName");
			if (GetTextBoxChar("txtPassword") != "")
				AddField(cmd, "txtPassword");
			AddField(cmd, "txtForenames");
			AddField(cmd, "txtLastName");
			AddField(cmd, "txtEmail");
			AddField(cmd, "ddlAccessLevel");
			AddField(cmd, "ddlProfile");
			AddField(cmd, "ddlAccessStatus");
			AddField(cmd, "ddlTimeZone");
			AddField(cmd, "ddlLanguage");
			AddField(cmd, "txtLivery");
		}

		bool Validate()
		{
			if (GetTextBoxChar("txtUserName").Trim() == "")
				RecordError("txtUserName", "NameRequired");
			return !IsError();
		}

		void Refresh(int person)
		{
			Mode.DbKeys.Factory = QueryKey("factory");
			Mode.DbKeys.SupportingOrg = QueryKey("supportingOrg");
			Mode.DbKeys.Person = person;
			RefreshPage();
		}

		protected override bool Command_ConfirmInsert()
		{
			if (!Validate())
				return false;
			int site = QueryKey("customer") + QueryKey("factory") + QueryKey("supportingOrg");
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.InsertPerson(CurrentLogin, QueryKey("organisation"), site);
			AddFields(cmd);
			IDataParameter newId = cmd.AddOUTParameter("NEW_ID", DbType.Int32);
			int error = db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			if (error != 0)
			{
				RecordError("txtUserName", "UserNameTaken");
				return false;
			}
			Refresh(Convert.ToInt32(newId.Value));
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			Mode.DbKeys.Person = QueryKey("person");
			if (!Mode.PageAllowsUpdate || !Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.UpdatePerson(CurrentLogin, QueryKey("organisation"), 0, QueryKey("person"));
			AddFields(cmd);
			int error = db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			if (error != 0)
			{
				RecordError("txtUserName", "UserNameTaken");
				return false;
			}
			Refresh(QueryKey("person"));
			return true;
		}
	}
}
