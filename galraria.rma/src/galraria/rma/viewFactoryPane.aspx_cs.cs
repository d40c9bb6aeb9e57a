using System;
using System.Data;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>A factory site (panes/configuration/viewFactoryPane.aspx).</summary>
	public class ViewFactoryPane : ViewSitePane
	{
		protected override string OrganisationKey { get { return "client"; } }
		protected override string SiteKey { get { return "factory"; } }

		protected override IDataReader GetSite(UserDatabase db, int organisation, int site)
		{
			return db.GetIndividualFactory(CurrentLogin, organisation, site);
		}

		protected override IStoredProcedureBuilder InsertSite(UserDatabase db, int organisation)
		{
			return db.InsertFactory(CurrentLogin, organisation);
		}

		protected override IStoredProcedureBuilder UpdateSite(UserDatabase db, int organisation, int site)
		{
			return db.UpdateFactory(CurrentLogin, organisation, site);
		}
	}
}
