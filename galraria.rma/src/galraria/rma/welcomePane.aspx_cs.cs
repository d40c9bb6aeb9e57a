using System;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The Welcome tab's pane (panes/welcome/welcomePane.aspx): the notices for the user's
	/// organisation and site.
	/// </summary>
	public class WelcomePane : WelcomeTabCommon
	{
		protected BtNoticesGrid grdNotices;

		protected override bool PageLoad_Read()
		{
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			grdNotices.DataSource = db.GetNoticeList(CurrentLogin, CurrentLogin.ClientId, CurrentLogin.SiteId);
			grdNotices.DataBind();
			db.CloseDatabase();
			return true;
		}
	}
}
