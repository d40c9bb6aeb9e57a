/*
 * Base page for the welcome tab. It builds links from the current login to the user's profile pane
 * in update mode and to the notice pane in insert mode. Each load checks the login and renews the
 * login lease, redirecting to the session page on failure.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using solsania.components;

namespace galraria.rma
{
    public class WelcomeTabCommon : solsania.components.PageCommon
    {
		#region PROPERTIES
        protected string UserProfileUrl
        {
            get
            {
                // The profile link is keyed by the client, site and person IDs of the signed-in
                // user, so it always opens that user's own profile.
                return "../configuration/viewUserPane.aspx?" + "Mode=Update" + "&organisation=" + CurrentLogin.ClientId + "&customer=" + CurrentLogin.SiteId + "&person=" + CurrentLogin.PersonId;
            }
        }
        protected string AddBroadcastMessageUrl
        {
            get
            {
                return "../welcome/viewNoticePane.aspx?" + "Mode=Insert" + "&organisation=" + CurrentLogin.ClientId + "&customer=" + CurrentLogin.SiteId;
            }
        }
		#endregion 

        #region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			base.OnInit(e);
		}

		#region GLOBAL HEADER AND FOOTER SETTINGS
		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender,e);
            if (CheckLogin())
            {
                string ip_address = Request.ServerVariables["REMOTE_ADDR"].ToString();
                // Unlike the ticketing page, restricted-access users are not redirected. A failed
                // lease renewal ends the session only when IsRestrictedAccess is false, so
                // restricted users stay signed in even then.
                if (!LoginLease.RegisterOrUpdateLogin(System.Convert.ToInt32(AgentId),
                                      CurrentLogin.RealName, CurrentLogin.UserName, ip_address,
                                      CurrentLogin.AccessLevel, CurrentLogin.PersonId) && !IsRestrictedAccess)
                {
                    Session.Abandon(); // no login free for this user: signed out, as at a refused sign-in
                    System.Web.HttpContext.Current.Response.Redirect("../common/session.aspx");
                }
            }
            else
            {
                System.Web.HttpContext.Current.Response.Redirect("../common/session.aspx");
            }
        }
		#endregion
		#endregion
	}
}
