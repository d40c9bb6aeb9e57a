/*
 * Base page for the ticketing tab. It holds the filter controls and ticket grids that a derived
 * page uses, and it turns the two checkboxes into the strings "TRUE" and "FALSE". Page_Load runs
 * the base load, sends restricted users away, then either renews the user's login lease or
 * abandons the session and redirects to the session page. PageLoad_Read blanks the page when it
 * cannot or should not fetch data.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	public class TicketingTabCommon : solsania.components.PageCommon
	{
        protected solsania.components.BtDropDownGeneric ddlTicketFilter;
        protected solsania.components.BtDropDownGeneric ddlDateFilter;
        protected Button btnView;
        protected Button btnNewTicket;

        protected CheckBox chkTT;
        protected CheckBox chkRMA;
        protected DropDownList ddlElement;

		protected BtTicketGrid gridTickets;
		protected BtTicketGrid gridRmaTickets;

		#region PROPERTIES
		/// <summary>
		/// Each query property in this region returns a fixed value whatever the controls hold:
		/// zero for numbers and the empty string for text.
		/// </summary>
		public int CallId
		{
			get {return(0);}
		}

		public String OrderBy
		{
			get {return ("");	}
		}

		public String StatusFilter
		{
			get {return("");}
		}

		public int SiteIdForQuery
		{
			get {return(0);}
		}

		public int ClientIdForQuery
		{
			get {return(0);}
		}

		public String AuxFilter
		{
			get {return("");}
		}

		public String CallStatus
		{
			get {return("");}
		}

		public int RaisedBy
		{
			get {return(0);}
		}

		public int AssignedTo
		{
			get {return(0);}
		}

		public String BeforeDate
		{
			get {return("");}
		}

		public String AfterDate
		{
			get {return("");}
		}

		public String ModAfterDate
		{
			get {return("");}
		}

		public String OpenBeforeDate
		{
			get {return("");}
		}

		public String CallType
		{
			get {return("");}
		}

		public String CallClass
		{
			get {return("");}
		}

		public String OurRef
		{
			get {return("");}
		}

		public String CustRef
		{
			get {return("");}
		}

		public String SerialNumbers
		{
			get {return("");}
		}

		public string SearchString
		{
			get {return("");}
		}
		#endregion 

        #region "
        /// <summary>
        /// Gives "TRUE" only when the chkTT control exists and is checked. A page without that
        /// control reads as "FALSE" instead of failing on null.
        /// </summary>
        protected string TickBoxJobs 
        {
            get 
            {
                if (chkTT != null)
                {
                    if (chkTT.Checked == false)
                        return "FALSE";
                    else
                        return "TRUE";
                }
                else return "FALSE";
            }

        }
        /// <summary>
        /// Same rule as TickBoxJobs, applied to chkRMA.
        /// </summary>
        protected string TickBoxRmas 
        {
            get 
            {
                if (chkRMA != null)
                {
                    if (chkRMA.Checked == false)
                        return "FALSE";
                    else
                        return "TRUE";
                }
                else
                    return "FALSE";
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

		override protected void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		#region GLOBAL HEADER AND FOOTER SETTINGS
		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender,e);
			// The one-argument Redirect ends the response, so restricted users never reach the
			// login check below.
			if(IsRestrictedAccess) Response.Redirect("../common/restrictedaccess.aspx");

			if (CheckLogin())
			{
                // The client address as the server sees it is passed into the lease along with the
                // login's identity fields.
                string ip_address = Request.ServerVariables["REMOTE_ADDR"].ToString();
                // AgentId is converted to int first, so a non-numeric value throws before any
                // lease work is done.
                if (!LoginLease.RegisterOrUpdateLogin(System.Convert.ToInt32(AgentId),
                                                  CurrentLogin.RealName, CurrentLogin.UserName, ip_address,
                                                  CurrentLogin.AccessLevel, CurrentLogin.PersonId))
                {
                    Session.Abandon(); // no login free for this user: signed out, as at a refused sign-in
                    System.Web.HttpContext.Current.Response.Redirect("../common/session.aspx");
                }
            }
			else
			{
                // A failed CheckLogin only redirects; unlike a refused lease, the session is not
                // abandoned here.
                System.Web.HttpContext.Current.Response.Redirect("../common/session.aspx");
            }
		}
		#endregion
		#endregion
        protected string NewTicketUrl 
        {
            get 
            {
                return Utils.NewTicketUrl;
            }
        }

        /// <summary>
        /// The base result is ignored. The page is cleared when KeysSatisfied fails or
        /// Mode.NoRefresh is set, and true is returned in every case, so callers cannot tell a
        /// cleared page from a loaded one.
        /// </summary>
        protected override bool PageLoad_Read()
        {
            base.PageLoad_Read();
            if (!this.KeysSatisfied() || Mode.NoRefresh)
            {
                //default tab 2 page when we cannot retrieve
                this.ClearPage();
            }
            return true;
        }
	}
}
