using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A site of an organisation (customer, factory or supporting organisation): read, insert,
	/// update. The tree passes the organisation as "organisation" for customers and as "client"
	/// for the others, and the site as "customer", "factory" or "supportingOrg".
	/// </summary>
	public abstract class ViewSitePane : ConfigTabCommon
	{
		protected abstract string OrganisationKey { get; }
		protected abstract string SiteKey { get; }
		protected abstract IDataReader GetSite(UserDatabase db, int organisation, int site);
		protected abstract IStoredProcedureBuilder InsertSite(UserDatabase db, int organisation);
		protected abstract IStoredProcedureBuilder UpdateSite(UserDatabase db, int organisation, int site);

		protected override bool PageLoad_Read()
		{
			if (!IsPostBack)
			{
				UserDatabase db = new UserDatabase();
				db.OpenDatabase();
				IDataReader r = GetSite(db, QueryKey(OrganisationKey), QueryKey(SiteKey));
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
			if (GetTextBoxChar("txtSiteName").Trim() == "")
				RecordError("txtSiteName", "NameRequired");
			return !IsError();
		}

		void AddFields(IStoredProcedureBuilder cmd)
		{
			AddField(cmd, "txtSiteName");
			AddField(cmd, "ddlStatus");
			AddField(cmd, "txtAddress");
			AddField(cmd, "txtPostCode");
			AddField(cmd, "txtSwitchboard");
			// the default ticket owner of a customer site
			AddField(cmd, "ddlDefaultOwner");
		}

		void Refresh(int organisation, int site)
		{
			string page = System.IO.Path.GetFileName(Request.FilePath);
			Mode.DbKeys.Organisation = 0;
			Mode.DbKeys.SetKey(SiteKey, site);
			RefreshPage(page + "?" + OrganisationKey + "=" + organisation);
		}

		protected override bool Command_ConfirmInsert()
		{
			if (!Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = InsertSite(db, QueryKey(OrganisationKey));
			AddFields(cmd);
			IDataParameter newId = cmd.AddOUTParameter("NEW_ID", DbType.Int32);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Refresh(QueryKey(OrganisationKey), Convert.ToInt32(newId.Value));
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			if (!Validate())
				return false;
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = UpdateSite(db, QueryKey(OrganisationKey), QueryKey(SiteKey));
			AddFields(cmd);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Refresh(QueryKey(OrganisationKey), QueryKey(SiteKey));
			return true;
		}
	}

	/// <summary>A customer site (panes/configuration/viewCustomerPane.aspx).</summary>
	public class ViewCustomerPane : ViewSitePane
	{
		protected override string OrganisationKey { get { return "organisation"; } }
		protected override string SiteKey { get { return "customer"; } }

		protected override IDataReader GetSite(UserDatabase db, int organisation, int site)
		{
			return db.GetIndividualCustomer(CurrentLogin, organisation, site);
		}

		protected override IStoredProcedureBuilder InsertSite(UserDatabase db, int organisation)
		{
			return db.InsertCustomer(CurrentLogin, organisation);
		}

		protected override IStoredProcedureBuilder UpdateSite(UserDatabase db, int organisation, int site)
		{
			return db.UpdateCustomer(CurrentLogin, organisation, site);
		}
	}
}
