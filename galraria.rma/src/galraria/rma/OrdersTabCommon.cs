/*
 * Base page for order tabs. On load it requires a login, then renews the user's login lease from
 * their remote address. A refused lease abandons the session unless access is restricted, and
 * either failure sends the browser to the session page.
 */
using System;
using System.Web;
using solsania.components;

namespace galraria.rma
{
	public class OrdersTabCommon : PageCommon
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender, e);
			if (CheckLogin())
			{
				string rip = Request.ServerVariables["REMOTE_ADDR"].ToString(); 
				if (!solsania.components.LoginLease.RegisterOrUpdateLogin(Convert.ToInt32(AgentId), CurrentLogin.RealName, CurrentLogin.UserName, rip, CurrentLogin.AccessLevel, CurrentLogin.PersonId) && !IsRestrictedAccess)
				{
					Session.Abandon(); // no login free for this user: signed out, as at a refused sign-in
					HttpContext.Current.Response.Redirect("../common/session.aspx");
				}
			}
			else
			{
				HttpContext.Current.Response.Redirect("../common/session.aspx");
			}
		}
	}
}
