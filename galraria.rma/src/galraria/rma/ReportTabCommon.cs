/*
 * Base page for report tabs that gates every load on access rights and login. Page_Load runs the
 * base load, sends restricted or expired-trial users to the restricted-access page, then renews
 * this user's login lease with the client address. When the lease is refused or no login is
 * present, it redirects to the session page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using galraria.rma;
using solsania.components;

namespace galraria.rma
{
    public class ReportTabCommon : solsania.components.PageCommon
    {
        override protected void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            // Redirect with no second argument ends the response, so a redirected request goes no
            // further through this method.
            if (IsRestrictedAccess || IsTrialLicenseAndExpired)
            {
                base.Response.Redirect(UrlDictionary.RestrictedAccess);
            }

            if (this.CheckLogin())
            {
                string myAddress = Request.ServerVariables["REMOTE_ADDR"].ToString();
                if (!LoginLease.RegisterOrUpdateLogin(
                        Convert.ToInt32(AgentId),
                        CurrentLogin.RealName,
                        CurrentLogin.UserName,
                        myAddress,
                        CurrentLogin.AccessLevel,
                        CurrentLogin.PersonId
                    ))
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
