using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>A supporting organisation's site (panes/configuration/viewSupportingOrgPane.aspx).</summary>
	public class ViewSupportingOrgPane : ViewSitePane
	{
		protected override string OrganisationKey { get { return "client"; } }
		protected override string SiteKey { get { return "supportingOrg"; } }

		protected override IDataReader GetSite(UserDatabase db, int organisation, int site)
		{
			return db.GetIndividualSupportingOrg(CurrentLogin, organisation, site);
		}

		protected override IStoredProcedureBuilder InsertSite(UserDatabase db, int organisation)
		{
			return db.InsertSupportingOrg(CurrentLogin, organisation);
		}

		protected override IStoredProcedureBuilder UpdateSite(UserDatabase db, int organisation, int site)
		{
			return db.UpdateSupportingOrg(CurrentLogin, organisation, site);
		}
	}
}
