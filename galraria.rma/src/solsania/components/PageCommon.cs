/*
 * Base page for the ticketing web forms. It works out each request's page mode and checks it
 * against the page's permissions. It copies values between the custom Bt controls and database
 * rows, system parameters and a preference cookie. Page_Load names the page from its URL and
 * builds a PageMode, from the Mode query value on first load or from the inputPageMode hidden
 * field on postback. Button handlers change that mode and the hidden field; OnPreRender then
 * enforces permissions, runs the matching overridable PageLoad_ hook and fills the key drop-downs.
 * The cookie is read once in Page_Load and reaches the browser only when SaveBrowserPreferences or
 * ResetCookieTimeout appends it.
 */
using System;
using System.Collections;
using System.Data;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CalsaVia.Common;
using galraria.rma;

namespace solsania.components
{
	public abstract class PageCommon : System.Web.UI.Page
	{
		/// <summary>
		/// The current request's mode, rebuilt in Page_Load on every request. It is null until
		/// Page_Load runs, which is why many members below test Mode for null and fall back to
		/// defaults.
		/// </summary>
		protected PageMode _pageMode;
		/// <summary>
		/// Hidden input that carries the mode name across postbacks. Page_Load seeds it from the
		/// Mode query value, the button handlers overwrite it, and on postback its value rebuilds
		/// the mode. A page without the control leaves this null, and its postbacks fall back to
		/// read mode.
		/// </summary>
		protected HtmlInputHidden inputPageMode;
		/// <summary>
		/// Count of field errors raised through RecordError during this request; IsError reports
		/// whether any were raised.
		/// </summary>
		protected int errors;
		protected Hashtable activeUsers;
		/// <summary>
		/// Preference cookie taken from the request in Page_Load. Changes made through
		/// SetBrowserPreference stay on the server until SaveBrowserPreferences or
		/// ResetCookieTimeout appends it to the response.
		/// </summary>
		private HttpCookie cookie;

		public PageCommon()
		{
			// ASP.NET sends unhandled exceptions to this relative page when custom errors are
			// enabled.
			ErrorPage = "../common/error.htm";
		}

		// 
		// Skin support and Common GUI ELEMENTS
		//

		public string UseSkin
		{
			// Page options come from the mode, so before Page_Load builds it this returns an empty
			// string and Skin falls through to its other sources.
			get {return GetPageOption("Skin");}
		}

		public string UseRowType
		{
			get {return GetPageOption("RowType");}
		}

		protected void Page_Load(object sender, System.EventArgs e) 
		{
			// An absent cookie is replaced by an empty one so the preference getters and setters
			// always have something to work on; it is not sent back until explicitly appended.
			cookie = Request.Cookies["RazorPrefs"];
            if (cookie == null)
                cookie = new HttpCookie("RazorPrefs"); 
			string url;
			string uri;
			url = Request.ServerVariables["URL"];
			// The page name is the last URL segment minus its five-character .aspx extension:
			// /site/tickets/viewTicket.aspx gives viewTicket. A last segment shorter than five
			// characters would make the next Substring throw.
			uri = url.Substring (url.LastIndexOf("/") + 1 );
			// remove the .aspx
			uri = uri.Substring(0,uri.Length-5);
			// On first load the mode comes from the Mode query value and is copied into the hidden
			// field so the following postback keeps it. On postback the hidden field is the only
			// source, and without it the page drops to read mode.
			if (! IsPostBack)
			{
				Mode = new PageMode(this,uri,(object)Request["Mode"]);
				Mode.PagePermissions = GuiLoader.PageSetting(this);
				if (inputPageMode!=null) inputPageMode.Value = Request["Mode"];
			}
			else
			{
				if (inputPageMode!=null) 
				{
					Mode = new PageMode(this,uri,(object)inputPageMode.Value);
					Mode.PagePermissions = GuiLoader.PageSetting(this);
				}
				else
				{
					Mode = new PageMode(this,uri,(object)PageMode.PageModes.READ);
					Mode.PagePermissions = GuiLoader.PageSetting(this);
				}
			}
		}

		
		
	
		protected override void OnInit(EventArgs e) 
		{
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)  
		{
			base.OnLoad(e);
            // The RedrawLHS flag is matched case-insensitively and is added by
            // RefreshPageUsingMode. When it is set, the response carries a script that resubmits
            // the first form of the parent frame named listFrame, so the list shown beside this
            // page is reloaded after a change.
            object action = HttpContext.Current.Request.QueryString["RedrawLHS"];
            if ((action != null) && (action.ToString().ToUpper() == "YES"))

            {
                HttpContext.Current.Response.Write("<script language=\"JavaScript\" type=\"text/JavaScript\">\n");
                HttpContext.Current.Response.Write("<!--\n");
                HttpContext.Current.Response.Write("if ( parent.listFrame != null && parent.listFrame.document != null && parent.listFrame.document.forms[0] != null)\n");
                HttpContext.Current.Response.Write("\tparent.listFrame.document.forms[0].submit();\n");
                HttpContext.Current.Response.Write("//-->\n");
                HttpContext.Current.Response.Write("</script>\n");
            }

		}

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
                       
                // Only pages whose name contains TABPANE get a browser status line. One particular
                // agent name gets its own fixed text. Otherwise, when a trial licence applies and
                // a system parameter is not TRUE, the line carries trial wording with either the
                // days left or an expiry note. In all remaining cases it carries the version text.
                // Any exception here is swallowed so unloading never fails.
                try
                {
                    if (Mode != null)
                    {
                        string root = Mode.PageName.ToUpper();
                        string status = "";
                        if (root.IndexOf("TABPANE") != -1)
                        {
                            if (Agent.Name.ToUpper() == "LORDALIA")
                                status = " LordaLia support helpdesk powered by www.helpdesk-vendor.example version: " + Utils.VersionInfo;
                            else
                                if ((Utils.sParameter("X1A773U").ToUpper() != "TRUE") && CalsaViaDatabase.TrialLicense)
                                {
                                    status = Utils.VersionInfo + " Trial Edition. See www.helpdesk-vendor.example for helpdesk downloads and upgrades. ";
                                    if (CalsaViaDatabase.TrialValid)
                                        status += CalsaViaDatabase.TimeLeftOnTrial.ToString() + " trial days left.";
                                    else
                                        status += "Trial expired.";
                                }
                                else
                                    status = Utils.VersionInfo + " eCRM web-helpdesk  www.helpdesk-vendor.example ";
                        }
                        if (status != "")
                        {
                                // The status text is placed inside a JavaScript string literal, so
                                // it must not contain double quotes; the year in the trailing HTML
                                // comment comes from the server clock at write time.
                                HttpContext.Current.Response.Write("<script language=\"JavaScript\" type=\"text/JavaScript\">\n<!--\nstatus=\"" + status + "\";\n//-->\n</script>\n\n");
                                HttpContext.Current.Response.Write("<!-- Copyright Sample Web Systems (www.web-systems.example) all rights reserved " + DateTime.Now.Year + " -->\n");
                        }
                    }
                }
                catch
                {
                    // could do with setting it up on absolute load
                    // should be ok
                }
                
        }

		protected override void OnPreRender(EventArgs e) 
		{
            // Each check redirects to the common bad-page with a message code when the requested
            // mode is not allowed by the page settings loaded in Page_Load; Response.Redirect ends
            // the request, so later checks and the hooks do not run.
            if ((Mode != null) && Mode.IsPageInsert && !Mode.PageAllowsInsert)
                HttpContext.Current.Response.Redirect("../common/badpage.aspx?Msg=GuiConfigCannotInsert");
            if ((Mode != null) && Mode.IsPageRead && !Mode.PageAllowsRead)
                HttpContext.Current.Response.Redirect("../common/badpage.aspx?Msg=GuiConfigCannotRead");
            if ((Mode != null) && Mode.IsPageUpdate && !Mode.PageAllowsUpdate)
                HttpContext.Current.Response.Redirect("../common/badpage.aspx?Msg=GuiConfigCannotUpdate");
            // Click events are raised before PreRender, so a button handler may already have
            // switched Mode.Mode. ProcessPage_Load therefore runs the hook for the mode chosen in
            // this request, and the key drop-downs are filled after it. Without a current login
            // neither step runs.
            if (Utils.CurrentLogin != null)
            {
                base.OnPreRender(e);
                ProcessPage_Load();
                PopulateKeyFields();
            }
		}
        
		/// <summary>
		/// Resets the data-bound fields inside each BtTableRow of the form: text boxes and tick-box
		/// sets to empty strings, drop-downs and radio lists to 0, and permission lists to no
		/// values. Fields marked KEY, or with no data field, keep their values. The form is the
		/// last HtmlForm among the page's top-level controls, or the first control when there is
		/// none. Any exception silently ends the walk.
		/// </summary>
		protected void ClearPage()
		{
			try
			{
				System.Web.UI.Control formControl = this.Controls[0];
				foreach (System.Web.UI.Control ct in Controls)
					if (ct is System.Web.UI.HtmlControls.HtmlForm) formControl = ct;
			
				foreach(System.Web.UI.Control ctrl in formControl.Controls)
				{
					if ((ctrl!= null) && (ctrl is BtTableRow))
					{
						foreach(System.Web.UI.Control ctrl1 in ctrl.Controls)
						{
							if (!(ctrl1 is WebControl)) continue;
							string usage = GuiLoader.GetDataField(this,(WebControl)ctrl1);
							if (usage != "")
							if (usage.ToUpper() != "KEY")
							{
								if (ctrl1 is BtTextBox)
								{
									BtTextBox tb = (BtTextBox)ctrl1;
									SetTextBox(tb,"");
								}
								else

									if (ctrl1 is BtDropDownList)
								{
									BtDropDownList tb = (BtDropDownList)ctrl1;
									SetDdl(tb,"0");
								}
								else

									if (ctrl1 is BtRadioButtonList)
								{
									BtRadioButtonList tb = (BtRadioButtonList)ctrl1;
									SetRadioButtons(tb,"0");
								}
								else
									if (ctrl1 is BtTickBoxSet)
								{
									BtTickBoxSet tb = (BtTickBoxSet)ctrl1;
									SetTickBoxSet(tb,"");
								}
								else
									if (ctrl1 is BtMultiList)
								{
								}
								else
									if (ctrl1 is BtListBoxPermissions)
								{
									SetPermissions(ctrl1 as BtListBoxPermissions,"");
								}
							}
						}
					}
				}
			} 
			catch 
			{}
		}
		
		// Information methods
		public string VersionInfo
		{
			get {return Utils.VersionInfo;}
		}


		public string LicenseSummary
		{
			get 
			{
				try
				{
					// AgentId is a string. If it does not convert to an integer, or the summary
					// call fails, the exception message is returned as text instead of
					// propagating.
					return LoginLease.LicenseSummary(Convert.ToInt32(AgentId));
				}
				catch (Exception ex)
				{
					return "Unable to establish licensing summary " + ex.Message;
				}
			}
		}

		public string LicenseDescription
		{
			get {return CalsaViaDatabase.DoDescribeLicences();}
		}

		public void ResetLicences()
		{
			CalsaViaDatabase.DoResetLicences();
		}

        /// <summary>
        /// DEPRECATED - this functionality now looks at license and free trial
        /// </summary>
		public bool LicenseExceeded
		{
			// Always false, so LoginPageMessageUrl always reports LicenseState=Ok.
			get 
			{
				return false;
			}
		}
		
        protected bool IsTrialLicense
        {
            get
            {
                return CalsaViaDatabase.TrialLicense;
            }
        }

        protected bool IsTrialLicenseAndValid
        {
            get
            {
                // Both trial checks are false outside a trial licence; within one, the database's
                // validity flag decides which of the two is true.
                return (IsTrialLicense && CalsaViaDatabase.TrialValid);
            }
        }

        protected bool IsTrialLicenseAndExpired
        {
            get
            {
                return (IsTrialLicense && !CalsaViaDatabase.TrialValid);
            }
        }

        protected int DaysLeftOnTrial
        {
            get
            {
                return CalsaViaDatabase.TimeLeftOnTrial;
            }
        }

        protected bool IsRestrictedAccess
        {
            get
            {
                // True only when there is a current login marked Restricted; having no login
                // counts as unrestricted.
                if ((CurrentLogin != null) && CurrentLogin.Restricted) return true;
                return false;
            }
        }



		public void SetPageOption(string option,string theValue)
		{
			// Both option accessors delegate to the mode, and before Page_Load has created it they
			// do nothing or return an empty string.
			if (Mode == null) 
				return;
			Mode.SetPageOption(option,theValue);
		}

		public string GetPageOption(string option)
		{
			if (Mode == null) 
				return "";
			return Mode.GetPageOption(option);
		}
		public string IframeSrc
		{
			get 
			{
				// Session TabFrame must be set, otherwise ToString on null throws. A URL without a
				// query is returned unchanged.
				string oldUrl = Session["TabFrame"].ToString();
				string url    = Session["TabFrame"].ToString();
                string[] urlParts = url.Split('?');
                // Not a full URL so return it
                if (urlParts.Length == 1)
                    return oldUrl;

                // Everything from DtTm to the end of the URL is taken as a stamp. For TabFrame
                // x.aspx?Mode=Update&DtTm=123 the stamp becomes 123 after upper-casing and
                // removing DTTM=. If that equals the stamp last stored in session,
                // x.aspx?Mode=Read is returned. Otherwise the stamp is stored, but only while
                // logged in, and the query is kept. Only the text between the first and second
                // question mark is kept as the query.
                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"DtTm.*$");
				System.Text.RegularExpressions.Match m = rx.Match(url);
				string urlDateTime = m.Value;
                if (HttpContext.Current.Session["LastDtTm"] == null)
                    HttpContext.Current.Session["LastDtTm"] = "";

				string sDtTm = HttpContext.Current.Session["LastDtTm"].ToString();
				urlDateTime = urlDateTime.ToUpper().Replace("DTTM=","");
				if (urlDateTime == sDtTm)
				{
					// strip that out
					return urlParts[0] + "?Mode=Read";
				}
				else
				// need to store new dtTm in session following a refresh
				{
                    if (LoggedInUser != null)
                        HttpContext.Current.Session["LastDtTm"] = urlDateTime;
					return urlParts[0] + "?" + urlParts[1];
				}
			}
		}

        /// <summary>
        /// Public field behind ButtonLegend; starts empty.
        /// </summary>
        public string _buttonLegend = "";

       public string ButtonLegend
        {
            get { return _buttonLegend; }
            set { _buttonLegend = value; }
        }
   
		
		

		public string IpAddress
			{
				get
				{
					return Utils.CurrentLogin.IpAddress;
				}
			}

		public string AgentId
			{
				get
				{
					// Returned as text; LicenseSummary converts it back to an integer and the
					// logout redirect appends it to the URL.
					return Agent.EstablishAgentId().ToString();
				}
			}

		public string SupportMessage
		{
			get 
			{
				// The session value wins whenever it is non-empty; otherwise a fixed team name is
				// shown.
				if (Utils.sSession("SupportMessage") != "") 
					return Utils.sSession("SupportMessage");
				return "Customer Support Team";
			}
		}

		public int DefaultTableRowWidth
        {
            get
            {
                // A Width value in the request overrides the configured width. A non-numeric value
                // makes Convert throw, and the catch falls back to the parameter, whose default
                // here is 408.
                try
                {
                    // Don't remove this line, it's there to go nowhere, set initial value to default at beginning
                    Utils.iParameter("DefaultTableRowWidth", 408);
                        
                    if(HttpContext.Current.Request["Width"] != null)
                        return Convert.ToInt32(HttpContext.Current.Request["Width"].ToString());
                    else
                        return Utils.iParameter("DefaultTableRowWidth", 408);
                }
                catch
                {
                    return Utils.iParameter("DefaultTableRowWidth", 408);
                }
            }
        }

		public int DefaultPaneWidth
		{
			// Pane width is the row width plus a fixed 22: with the default row width of 408 this
			// gives 430.
			get {return DefaultTableRowWidth + 22;}
		}

		public string Skin
		{
			get 
			{
				// The first non-empty source wins, in this order. 1) The page's Skin option. 2) A
				// ForceSkin request value. 3) A skin forced earlier in this session. 4) The
				// login's user livery, which overrides its client livery. 5) The agent livery held
				// in session. 6) The skin system parameter. 7) Finally Skin_A.
				if (UseSkin != "")
					return UseSkin;
				string result = "";
                // allows the version of the interface to be forced
                if (HttpContext.Current.Request["ForceSkin"] != null)
                {
                    // ForceSkin is upper-cased and accepted only if it consists of letters,
                    // digits, underscores or hyphens: ForceSkin=blue yields BLUE, while a value
                    // containing a slash or dot is ignored. An accepted value is kept in session,
                    // so later requests keep that skin without the parameter.
                    string sk = HttpContext.Current.Request["ForceSkin"].ToString().ToUpper();
                    if (sk != "" && System.Text.RegularExpressions.Regex.IsMatch(sk, @"^[A-Z0-9_\-]+$"))
                    {
                        HttpContext.Current.Session["ForceLivery"] = sk;
                        return sk;
                    }
                }
                if (HttpContext.Current.Session["ForceLivery"] != null)
                    return HttpContext.Current.Session["ForceLivery"].ToString();

				LoggedInDetails l = Utils.CurrentLogin;				
				if (l != null)
				{
					if (l.UseClientLivery != "" ) 
                        result = l.UseClientLivery;
					if (l.UseUserLivery != "")   
                        result = l.UseUserLivery;

				}
				if (result == "")
                {
                    object agentLivery = HttpContext.Current.Session["AgentLivery"];
                    if ((agentLivery != null) && (agentLivery.ToString() != ""))
                        result = agentLivery.ToString();
                }
				if (result == "")
                    result = (Utils.sParameter("skin") == "")? "Skin_A": Utils.sParameter("skin");
				return result;

			}
		}

		public string SkinPath
		{
			get
			{
				// Built from Skin, so it follows the full resolution order above and changes as
				// soon as a ForceSkin value is accepted.
				string result = RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/skins/" + Skin;
                return result;
			}
		}

		public string SkinPathCommon
		{
			get
			{
				return Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/skins/common/";
			}
		}

		public string SkinPathCommonNoHttp
		{
			get
			{
				// Unlike SkinPathCommon this is rooted at the site sub-folder rather than at
				// RelativeSitePath.
				return "/" + Utils.SiteSubSubfolder + "/" + Utils.HtmSubSubfolder + "/skins/common/";
			}
		}

		public string RelativeSitePath
		{
			get
			{
				return Utils.RelativeSitePath;
			}
		}

		public string PanePath
		{
			get
			{
				return Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/panes/";
			}
		}

		public string LogoPath
		{
			get
			{
				string logo = Agent.Logo;
				LoggedInDetails l = Utils.CurrentLogin;				
				if (l != null)
				{
                    if ((l.UseClientLogo != null) && (l.UseClientLogo != ""))
                    {
                        if (l.UseClientLogo.ToLower().StartsWith("http://")) 
                            logo = l.UseClientLogo;
                        else
                            logo = RelativeSitePath + "/custom/" + l.UseClientLogo;
                    }
                    if (l.UseSiteLogo != "") 
                        if (l.UseSiteLogo.ToLower().StartsWith("http://")) 
                            logo = l.UseSiteLogo;
                        else
                            logo = RelativeSitePath + "/custom/" + l.UseSiteLogo;
				}
				return logo;

			}
		}

		public string Translate(string code)
		{
            return LanguageLoader.Translate(code);
		}


		public bool SupportsTT
		{
			get {return Utils.SupportsTT;}
		}

		public bool SupportsRMA
		{
			get {return Utils.SupportsRMA;}
		}

		public bool SupportsFR
		{
			get {return Utils.SupportsFR;}
		}

        public bool SupportsSL
        {
            get { return Utils.SupportsSL; }
        }
        
        protected bool IsDemoMode
        {
            get
            {
                return Utils.IsDemoMode;
            }
        }
        
        public bool IsSupportUser
        {
            get { return Utils.IsSupportUser; }
        }

        public bool IsSysAdmin
        {
            get { return Utils.IsSysAdmin; }
        }

        // summaries on a per operator basis
        public bool IsPrimaryAgent
        {
            get { return Utils.IsPrimaryAgent; }
        }

		public bool TeeChartsEnabled
		{
			get { 
				// The chart mode parameter defaults to empty, so this is false unless the
				// parameter is set, in any case, to the value compared here.
				return (Utils.sParameter("BTCHARTMODE","").ToUpper() == "TEECHART");
			}
		}

		
		protected string ShowImage(string imagePath)
		{
				// imagePath is inserted into the src attribute as given, relative to the current
				// skin's images folder.
				return "<img src=\"" + SkinPath + "/images/" + imagePath + "\">";
		}


		// Labels
		public string Tier1Legend
		{
			get {return Translate("Tier1");}
		}
		
		public string Tier2Legend
		{
			get	{return Translate("Tier2");}
		}
		
		public string UserLegend
		{
			get	{return Translate("User");}
		}
		
		public string ProductName
		{
			get	{return Utils.ProductName;}
		}

		public string ProductUrl
		{
			get	{return Utils.ProductUrl;}
		}

		public string UpgradeUrl
		{
			get	{return Utils.UpgradeUrl;}
		}


		public bool IsProduct(string prodName)
		{
			// Case-insensitive, so IsProduct("abc") matches a product name of ABC.
			return (prodName.ToUpper() == ProductName.ToUpper());
		}


		public bool SetTextInLabelOrBox(string id,string val)
		{
			// Returns true whenever a control with the id exists, even one that is neither a Label
			// nor a TextBox, in which case nothing is set; false only when no control is found.
			object ctl = FindControl(id);
			if (ctl!=null)
			{
				if (ctl is Label) 
				{
					Label l = (Label)ctl;
					l.Text = val;
				}
				else
					if (ctl is TextBox) 
				{
					TextBox l = (TextBox)ctl;
					l.Text = val;
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool ShowChangeStateInNoteBox
		{
			get
			{
				// True only when the ChangeStatusOnNotes parameter is TRUE in any case, the user
				// is a support user, and the session login's access level is exactly SUPP or
				// ADVSUPP.
				bool result = false;
				if (Utils.sParameter("ChangeStatusOnNotes","FALSE").ToUpper()=="TRUE")
				{
					if (IsSupportUser)
					{
						if ((LoggedInUser.AccessLevel == "SUPP") || (LoggedInUser.AccessLevel == "ADVSUPP"))
							result = true;
					}
				}
				return result;
			}
		}

		public bool FeatureTeeCharts
		{
			get { return Utils.FeatureEnabled(Utils.Feature.TeeCharts,false);}
		}

		public bool FeatureMultiAgents
		{
			get { return Utils.FeatureEnabled(Utils.Feature.MultiAgents,false);}
		}

		// commands - assumes that you are either framed or part of a file
		protected void RefreshPageAbort(string pageName)
		{
			// Mode must be set. An abandoned insert goes to the common abort page, an abandoned
			// update reloads in update mode, and anything else reloads in read mode.
			if (Mode.IsPageInsert)
				Response.Redirect("../common/abort.aspx");
			else
			if (Mode.IsPageUpdate)
				RefreshPageUsingMode(pageName,PageMode.PageModes.UPDATE);
			else
				RefreshPage(pageName);
		}

		// commands - assumes that you are either framed or part of a file
		protected void RefreshPage()
		{
			// the page's own path as requested: PageName is upper case, which a case-sensitive
			// file system does not find
			RefreshPage(Request.FilePath);
		}

		protected void RefreshPage(string pageName)
		{
			RefreshPageUsingMode(pageName,PageMode.PageModes.READ);
		}

		protected void RefreshPageInsert(string pageName)
		{
			RefreshPageUsingMode(pageName,PageMode.PageModes.INSERT);
		}

		protected void RefreshPageUsingMode(string pageName,PageMode.PageModes m)
		{
			// The mode is appended with ? or &, depending on whether the page name already has a
			// query: a.aspx becomes a.aspx?Mode=Read and a.aspx?Id=3 becomes
			// a.aspx?Id=3&Mode=Read. The key query text from DbKeys follows, then RedrawLHS=Yes,
			// which makes OnLoad on the reloaded page refresh the list frame. The redirect ends
			// this request.
			string URL =  pageName;
			string sep = "?";       
			if (pageName.IndexOf("?")>-1)
                sep = "&";

			PageMode.PageModes m1 = m;
			switch (m1)
			{
				case PageMode.PageModes.READ:   URL += sep + "Mode=Read";	break;
				case PageMode.PageModes.INSERT: URL += sep + "Mode=Insert";	break;
				case PageMode.PageModes.UPDATE: URL += sep + "Mode=Update";	break;
				case PageMode.PageModes.DELETE: URL += sep + "Mode=Delete";	break;
				default:                        URL += sep + "Mode=Read";	break;
			}
			URL += Mode.DbKeys.GenerateQueryString();
            URL += "&RedrawLHS=Yes";
		Response.Redirect(URL);
		}

        protected void SetErrorMessage(string message)
        {
            // Only a control with id lblErrorMessage is used; if the page has none, the message is
            // dropped.
            Label l = (Label)FindControl("lblErrorMessage");
            if (l != null)
            {
                l.Visible = true;
                l.Text = message;
            }
        }

        protected void RecordError(string id, string message)
        {
            // The error is counted before the message is attached, so even an empty message, which
            // SetValidatorMessage ignores, still makes IsError true. SetValidatorMessage throws
            // when the id is not found, which skips the HTML comment and the summary message
            // below.
            errors++;
            SetValidatorMessage(id, message);
            if (HttpContext.Current != null)
                Response.Write("\n<!-- Error at control:" + id + " message:" + message + "-->");
            SetErrorMessage("Some errors have been detected on fields shown with a red cross. Move your mouse over the red cross for more assistance.");
        }

        protected bool IsError()
        {
            return (errors > 0);
        }

        protected bool IsValidEmailAddress(string address)
        {
            return Utils.ValidEmailAddress(address);
        }


		protected void btnLogout_Click(object sender, System.EventArgs e)
		{
			// The agent id is captured at the start so the restart URL can carry it; with no
			// session login the click does nothing.
			string origUrl =  System.Web.HttpContext.Current.Request.ServerVariables["URL"].ToString();
			string uri = AgentId;
			if (LoggedInUser == null) return;

			// support the reselection of the client side cookie preferences
			string client_preferences = GetBrowserPreference("LoginPrefs").ToUpper();
			if (client_preferences == "IMMEDIATELY")
			{
				SetBrowserPreference("LoginPrefs","USERNAME");
				SetBrowserPreference("PassWord","");
				SaveBrowserPreferences();
			}
			// release the locks on their login
			LoginLease.ReleaseLease(LoggedInUser.AgentId,LoggedInUser.UserName,LoggedInUser.IpAddress);
			Session.Abandon();
			// force restart
			uri = origUrl + "?AgentId=" + uri;
            if (System.Web.HttpContext.Current.Request["ForceSkin"] != null)
                uri += "&ForceSkin=" + System.Web.HttpContext.Current.Request["ForceSkin"].ToString();
			
			Response.Redirect(uri);

		}
		
	protected void btnGetTicket_Click(object sender, System.EventArgs e)
	{
		TextBox txtTicketNo = (TextBox)FindControl("txtTicketNo");
		// Only a non-empty numeric ticket number is launched; otherwise the click does nothing.
		if ((txtTicketNo != null) && (txtTicketNo.Text != "") && Utils.IsNumeric(txtTicketNo.Text))
		{	
			Utils.launchTicket(txtTicketNo.Text);
		}
	}
	
	protected void btnGetTicketsWithOrganisation_Click(object sender, System.EventArgs e)
	{
		// Uses the current record's organisation, customer and person keys with the JOBS-ACTIV
		// filter.
		Utils.launchTicketListWithQuery(Mode,"JOBS-ACTIV",Mode.DbKeys.Organisation.ToString(),Mode.DbKeys.Customer.ToString(),Mode.DbKeys.Person.ToString());
	}

  protected void btnGetAssignedTicketsWithOrganisation_Click(object sender, System.EventArgs e)
  {
      // Create URL 
      string url = SkinPath + "/tabpane.aspx?tab_sel=Tickets";
      // The person key is sent as Owner here, whereas LaunchTicketListWithQuery sends it as
      // Person.
      url += "&Owner=" + Mode.DbKeys.Person.ToString();
      url += "&TicketFilter=JOBS-ACTIV";
      url += Utils.UrlTickArg();

      // Update page and end
      HttpContext.Current.Response.Write("<script language=\"JavaScript\" type=\"text/JavaScript\">\n");
      HttpContext.Current.Response.Write("<!--\n");
      HttpContext.Current.Response.Write("self.top.location=\"" + url + "\"\n");
      HttpContext.Current.Response.Write("//-->\n");
      HttpContext.Current.Response.Write("</script>\n");
      HttpContext.Current.Response.End();
  }

	protected void btnReturnToTicket_Click(object sender, System.EventArgs e)
	{
		// Record keys are concatenated straight into the query, and read mode is forced.
		string url = "../tickets/viewTicketPane.aspx?Mode=Read" + "&Organisation=" + Mode.DbKeys.Organisation + "&Customer=" + Mode.DbKeys.Customer + "&CallId=" + Mode.DbKeys.CallId + Utils.UrlTickArg();
		HttpContext.Current.Response.Redirect(url);
	}

	protected string LaunchTicketListWithQuery(string text,string TicketFilter,string Organisation,string Customer,string Person)
	{
		string url = SkinPath + "/tabpane.aspx?tab_sel=Tickets";
		// Empty arguments are left out of the query. For Organisation 5, empty Customer and
		// Person, and filter JOBS-ACTIV the link is
		// SkinPath/tabpane.aspx?tab_sel=Tickets&Organisation=5&TicketFilter=JOBS-ACTIV followed by
		// the tick argument. Target _top opens it over all frames, and the link text is
		// translated.
		url += Organisation != ""  ? "&Organisation=" + Organisation : "";
		url += Customer != ""      ? "&Customer=" + Customer          : "";
		url += Person != ""        ? "&Person=" + Person              : "";
		url += TicketFilter != ""  ? "&TicketFilter=" + TicketFilter  : "";
		url += Utils.UrlTickArg();
		string result = "<a href=\"" + url + "\" target='_top'>" + LanguageLoader.Translate(text) + "</a>";
		return result;
	}
		
	// buttons

	protected void btnInsert_Click(object sender, System.EventArgs e)
	{
		// Only the mode is switched here. The hidden field set to Insert makes later postbacks
		// rebuild the page in insert mode. Click events precede PreRender, so PageLoad_Insert
		// already runs in this same request.
		if (Mode.IsInsertable)
		{
			Mode.Mode =  PageMode.PageModes.INSERT;
			inputPageMode.Value = "Insert";
			Mode.CommandIssued = true;	
		}
	}

	protected void btnUpdate_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (Mode.IsUpdateable)
			{
				Mode.Mode =  PageMode.PageModes.UPDATE;
				inputPageMode.Value = "Update";
				Mode.CommandIssued = true;
			}
		}
		catch
		{}
	}

	protected void btnAbort_Click(object sender, System.EventArgs e)
	{
		RefreshPage(HttpContext.Current.Request.FilePath);
	}
	
	protected void btnConfirmInsert_Click(object sender, System.EventArgs e)
	{
		try
		{
			// The page returns to read mode only when the page's Command_ConfirmInsert reports
			// success; on failure it stays in insert mode with its fields as entered. Other
			// exceptions are swallowed.
			if (Mode.IsInsertable && Command_ConfirmInsert())
			{
				Mode.Mode =  PageMode.PageModes.READ;
				inputPageMode.Value = "Read";

			}
		}
		// a redirect's thread abort goes on to end the request (Mono keeps one caught here pending)
		catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
		{}
	}

	protected void btnConfirmUpdate_Click(object sender, System.EventArgs e)
	{
		try
		{
			// As with insert, read mode is restored only when Command_ConfirmUpdate returns true.
			if (Mode.IsUpdateable && Command_ConfirmUpdate())
			{
				Mode.Mode =  PageMode.PageModes.READ;
				inputPageMode.Value = "Read";
			}
		}
		// a redirect's thread abort goes on to end the request (Mono keeps one caught here pending)
		catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
		{}
	}

	protected void btnDelete_Click(object sender, System.EventArgs e)
	{
		try
		{
			// Switching to delete mode makes PageLoad_Delete run at PreRender;
			// Command_ConfirmDelete later decides whether the page goes back to read mode.
			if (Mode.IsDeleteable)
			{
				Mode.Mode =  PageMode.PageModes.DELETE;
				inputPageMode.Value = "Delete";
				Mode.CommandIssued = true;
			}
		}
		catch
		{}
	}

	protected void btnConfirmDelete_Click(object sender, System.EventArgs e)
	{
		try
		{
			if (Mode.IsDeleteable && Command_ConfirmDelete())
			{
				Mode.Mode =  PageMode.PageModes.READ;
				inputPageMode.Value = "Read";
			}
		}
		// a redirect's thread abort goes on to end the request (Mono keeps one caught here pending)
		catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
		{}
	}
		
	protected void btnDownload_Click(object sender, System.EventArgs e)
	{
		try
		{
			// Command_DownloadFile decides success; a successful download puts the page back in
			// read mode.
			if (Command_DownloadFile())
			{
				Mode.Mode =  PageMode.PageModes.READ;
				inputPageMode.Value = "Read";
			}
		}
		// a redirect's thread abort goes on to end the request (Mono keeps one caught here pending)
		catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
		{}
	}
		
		private void AddToDownloadText(ref string s,string label,string val)
		{
			// Pads the label to a fixed 20-character column: Name becomes Name: followed by 15
			// spaces. Labels of 20 or more characters are cut, losing the colon. Each entry starts
			// on a new CRLF line.
			label = label + ":                                   ";
			label = label.Substring(0,20);
			s = s + "\r\n" + label + " " + val;
		}

		public string GetPageSummary()
		{
			try
			{
				string txt;
				string htm = "";
				// Builds a plain-text summary of the visible fields in each BtTableRow, one line
				// per field. The form is taken as the page's first control here, rather than
				// searched for as in ClearPage. Any exception discards everything and returns an
				// empty string.
				txt = "Summary from " + Mode.PageName;
				txt = txt + "\r\n----------------------------------------------";
				System.Web.UI.Control formControl = this.Controls[0];

				foreach(System.Web.UI.Control ctrl in formControl.Controls)
				{
					if ((ctrl!=null) && (ctrl.GetType().ToString().ToUpper().IndexOf("BTTABLEROW")!=-1))
					{
						foreach(System.Web.UI.Control cntl in ctrl.Controls)
						{
							if ((cntl is System.Web.UI.WebControls.WebControl) &&  (Mode.IsVisible((System.Web.UI.WebControls.WebControl) cntl)))
							{
								htm = cntl.GetType().ToString();
								if (htm.IndexOf("BtTextBox")>-1)
								{
									BtTextBox tb = (BtTextBox)cntl;
									AddToDownloadText(ref txt,tb.Legend,tb.Text);
								}
								else
									if (cntl is BtDropDownDate)
								{
									BtDropDownDate tb = (BtDropDownDate)cntl;
									AddToDownloadText(ref txt,tb.Legend,tb.TheDate.ToShortDateString());
								}
								else
									if (htm.IndexOf("BtDropDown")>-1)
								{
									BtDropDownList tb = (BtDropDownList)cntl;
									AddToDownloadText(ref txt,tb.Legend,tb.SelectedItem.Text);
								}
								else
									if (cntl is BtRadioButtonList)
								{
									BtRadioButtonList tb = (BtRadioButtonList)cntl;
									AddToDownloadText(ref txt,tb.Legend,tb.SelectedItem.Text);
								}
								else
									if (cntl is BtTickBoxSet)
								{
									BtTickBoxSet tb = (BtTickBoxSet)cntl;
									AddToDownloadText(ref txt,tb.Legend,tb.RenderAsTextString());
								}
							}



						}
					}
				}
				return txt;
			} 
			catch
			{
			}
			return "";

		}

		public string GetNotesSummary()
		{
			string txt = "";
			// Notes are added only when the page is keyed to a ticket with CallId above zero. Each
			// note row adds a separator, the author, the creation time and the text, plus an
			// attachment line when the ATTACHMENT column is non-empty.
			int tktId = Mode.DbKeys.CallId;
			if (tktId>0)
			{
				txt = "\r\n\r\nNotes for " + Translate("Ticket") + tktId + "\r\n";
                // The database is opened before the notes are read and closed after them, inside a
                // using block that also disposes it.
                TicketDatabase db = new TicketDatabase();
                using (db)
                {
                    db.OpenDatabase();
                    DataView notes = db.GetJobNoteList(CurrentLogin, tktId, "", true);
                    foreach (DataRowView r in notes)
                    {
                        txt = txt + "\r\n\r\n--------------------\r\nNoted added by " + r["REALNAME"].ToString() + " on " + r["CREATED_DATE_TIME"].ToString() + "\r\n" + r["NOTE_TEXT"].ToString();
                        if (r["ATTACHMENT"].ToString() != "")
                            txt = txt + "\r\n[Attachment " + r["ATTACHMENT"].ToString() + "]";
                    }
                    db.CloseDatabase();
                }
			}
			return txt;
		}

		protected void btnDownloadSummary_Click(object sender, System.EventArgs e)
		{
			try
			{
				string txt = "";
				txt = GetPageSummary();
				txt = txt  + GetNotesSummary();


				// Headers are cleared and the text is sent as an attachment named PageSummary_
				// plus the page name; Response.End stops normal rendering so the file holds only
				// the summary.
				HttpContext.Current.Response.ClearHeaders();
				HttpContext.Current.Response.ContentType = "application/txt";
				HttpContext.Current.Response.AppendHeader("Content-Disposition","attachment; filename=\"PageSummary_" + Mode.PageName + ".txt\"");

				HttpContext.Current.Response.Write(txt);
				HttpContext.Current.Response.End();
				
			} 
			catch
			{
			}
		}

		// method calls from the page investigation
		protected bool ProcessPage_Load()
		{
            // Agent initialisation runs before the mode check, so it happens even when Mode is
            // null. The switch picks the overridable hook for the current mode; hidden and any
            // other mode count as success.
            bool success = false;
            Agent.AgentInit();
			if (Mode == null)
				return true;

			switch (Mode.Mode)
			{
				case PageMode.PageModes.READ:
					success = PageLoad_Read();
					break;
				case PageMode.PageModes.INSERT:
					success = PageLoad_Insert();
					break;
				case PageMode.PageModes.UPDATE:
					success = PageLoad_Update();
					break;
				case PageMode.PageModes.DELETE:
					success = PageLoad_Delete();
					break;
				default:
					success = true;
					break;
			}
			return success;
		}
		
		/// <summary>
		/// The default hooks do nothing and report success; a page overrides the ones it needs.
		/// </summary>
		protected virtual bool PageLoad_Read()
		{
			return true;
		}

		protected virtual bool PageLoad_Insert()
		{
			return true;
		}
		
		protected virtual bool PageLoad_Update()
		{
			return true;
		}
		
		protected virtual bool PageLoad_Delete()
		{
			return true;
		}
		
		/// <summary>
		/// Confirm hooks return whether the command succeeded; the button handlers above return the
		/// page to read mode only on true.
		/// </summary>
		protected virtual bool Command_ConfirmInsert()
		{
			return true;
		}
		protected virtual bool Command_ConfirmUpdate()
		{
			return true;
		}
		
		protected virtual bool Command_ConfirmDelete()
		{
			return true;
		}
		
		protected virtual bool Command_ConfirmAbandon()
		{
			return true;
		}
		
		protected virtual bool Command_DownloadFile()
		{
			return true;
		}
		
		// User and Security

		protected LoggedInDetails LoggedInUser
		{
			// The login held in session under LoggedInDetails, or null; CurrentLogin below reads
			// Utils.CurrentLogin instead.
			get {return (LoggedInDetails)System.Web.HttpContext.Current.Session["LoggedInDetails"];}
		}

		public LoggedInDetails CurrentLogin
		{
			get {return Utils.CurrentLogin;}
		}

		public PageMode Mode
		{
			get	{return _pageMode;}
			set	{_pageMode = value;}
		}

		public bool PageIsRead
		{
			// Each of these mode tests is false while Mode is null, so they can be used before
			// Page_Load.
			get {return Mode != null && Mode.Mode == PageMode.PageModes.READ;}
		}
		public bool PageIsInsert
		{
			get {return Mode != null && Mode.Mode == PageMode.PageModes.INSERT;}
		}
		public bool PageIsUpdate
		{
			get {return Mode != null && Mode.Mode == PageMode.PageModes.UPDATE;}
		}
		public bool PageIsDelete
		{
			get {return Mode != null && Mode.Mode == PageMode.PageModes.DELETE;}
		}

		public bool PageIsHidden
		{
			get {return Mode != null && Mode.Mode == PageMode.PageModes.HIDDEN;}
		}




	

		// SECURITY and KEYS
		//
		//
		private void PopulateKeyField(string id)
		{
			// Marks the drop-down as a key and asks it to fill itself; a missing control, or one
			// that is not a BtDropDownList, is skipped.
			if (CurrentLogin != null)
			{
				BtDropDownList ddl = this.FindControl(id) as BtDropDownList;
				if (ddl != null)
				{
					ddl.Key = "Yes ";
					ddl.PopulateKey();
				}
			}
		}

		// get all the key document from the secuity levels
		protected void PopulateKeyFields()
		{
			if (CurrentLogin != null)
			{
				// Ten fixed control ids are tried; any id the page does not have is skipped.
				PopulateKeyField("ddlOrganisation");
				PopulateKeyField("ddlCustomer");
				PopulateKeyField("ddlFactory");
				PopulateKeyField("ddlSupportingOrg");
				PopulateKeyField("ddlPerson");
				PopulateKeyField("ddlFilterOwner");
				PopulateKeyField("ddlServElem");
				PopulateKeyField("ddlForumId");
				PopulateKeyField("ddlForumMessageId");
				PopulateKeyField("ddlContract");
			}
		}
		
		/// <summary>
		/// Arange to have user logged in already or perform an automatic login from client side cookies
		/// </summary>
		/// <returns></returns>
		protected bool CheckLogin()
		{
			return CheckLogin(false);
		}

        protected bool CheckLogin(bool DoNotRedirect)
        {
            // A missing login, or one whose access level is NOLOGIN in any case, counts as not
            // logged in.
            if ((CurrentLogin == null) || (CurrentLogin.AccessLevel.ToUpper() == "NOLOGIN"))
            {
                bool result = false;
                string prefs = GetBrowserPreference("LoginPrefs");
                string remoteAddr = Request.ServerVariables["REMOTE_ADDR"].ToString();
                string un = GetBrowserPreference("UserName");
                string pw = GetBrowserPassword();

                // Automatic login needs LoginPrefs to be exactly IMMEDIATELY, matched
                // case-sensitively here. It also needs a stored user name and a password that the
                // machine key can unprotect. GetBrowserPassword returns empty for anything else,
                // which blocks the attempt.
                if ((prefs == "IMMEDIATELY") && (pw != "") && (un != ""))
                {
                    result = LoggedInDetails.AttemptLogin(Agent.EstablishAgentId(), un, pw, remoteAddr);
                }

                if (result)
                {
                    // user was logged in automatically
                    return true;
                }
                else
                {   
                    // user was not logged in - instigate full page reload containing login forms only
                    string query = (Request.QueryString != null) ? Request.QueryString.ToString() : "";
                    // On failure a script sends the top window to the skin's tabpane page with the
                    // current query string. The page itself keeps running, so callers must stop
                    // their own work when this returns false.
                    Response.Write("<script language=\"JavaScript\" type=\"text/JavaScript\">\n");
                    Response.Write("<!--\n");
                    Response.Write("self.top.location=\"" + SkinPath + "/tabpane.aspx?" + query + "\"\n");
                    Response.Write("//-->\n");
                    Response.Write("</script>\n");                
                    return false;
                }
            }
            else
            {
                return true;
            }
        }


        public bool KeysSatisfied()
        {
            // The result is cached in fields of this page instance, so it is computed once per
            // request; later calls do not see control changes made after the first.
            if (KeySatisfiedResultCached)
                return KeySatisfiedResult;

            bool allKeysSatisfied = true;
            try
            {
                System.Web.UI.Control formControl = this.Controls[0];
                foreach (System.Web.UI.Control ct in Controls)
                    if (ct is System.Web.UI.HtmlControls.HtmlForm) formControl = ct;

                foreach (System.Web.UI.Control ctrl in formControl.Controls)
                {
                    if ((ctrl != null) && (ctrl.GetType().ToString().ToUpper().IndexOf("BTTABLEROW") != -1))
                    {
                        foreach (System.Web.UI.Control ctrl1 in ctrl.Controls)
                        {
                            if (!(ctrl1 is WebControl)) continue;
                            // Any control whose data field is KEY is treated as a BtDropDownList.
                            // A visible key with nothing selected, or with value 0, makes the
                            // result false. An exception ends the scan, and whatever was found so
                            // far is cached.
                            string usage = GuiLoader.GetDataField(this, (WebControl)ctrl1);
                            if (usage.ToUpper() == "KEY")
                            {
                                BtDropDownList ddl = (BtDropDownList)ctrl1;
                                if (ddl.Visible && Mode.IsVisible(ddl) && (ddl.SelectedItem == null || ddl.SelectedItem.Value == "0"))
                                    allKeysSatisfied = false;
                            }
                        }
                    }
                } 
            }
            catch {}

            KeySatisfiedResult = allKeysSatisfied;
            KeySatisfiedResultCached = true;
            return allKeysSatisfied;
        }

        /// <summary>
        /// Cache for KeysSatisfied; KeySatisfiedResult is meaningful only once the flag is set.
        /// </summary>
        private bool KeySatisfiedResultCached = false, KeySatisfiedResult;
        
        //
		// METHODS for filling out pages from the database
		//
		
		/////////////////////////////////
		// Populate the GUI
        /////////////////////////////////

        protected void LoadPageFromDatabase(System.Data.IDataReader reader)
        {
            // Copies the reader's current row into the form: each control in a BtTableRow whose
            // data field is not empty, KEY or NONE is filled from the reader column of that name.
            // The reader must already be positioned on a row. The first failure stops the copy and
            // logs the last type, field and value tried, with the row and control ids.
            string type = "";
            string usage = "";
            string dataVal = "";
            System.Web.UI.Control ctrlOuter = null;
            System.Web.UI.Control ctrl1 = null;
            try
            {
                if ((Controls == null) || (Controls[0] == null)) return;
                System.Web.UI.Control formControl = null;
                foreach (System.Web.UI.Control ctrl in Controls)
                {
                    if ((ctrl != null) && (ctrl is System.Web.UI.HtmlControls.HtmlForm)) 
                        formControl = ctrl;
                }
                if (formControl == null) return;
                foreach (System.Web.UI.Control ctrl in formControl.Controls)
                {
                    ctrlOuter = ctrl;
                    if ((ctrl != null) && (ctrl is BtTableRow))
                    {
                        foreach (System.Web.UI.Control ctrl11 in ctrl.Controls)
                        {
                            ctrl1 = ctrl11;
                            if (ctrl11 is WebControl)
                            {
                                usage = GuiLoader.GetDataField(this, (WebControl)ctrl11);
                                if ((usage != null) && (usage != "") && (usage.ToUpper() != "KEY") && (usage.ToUpper() != "NONE"))
                                {
                                    type = ctrl11.GetType().ToString();
                                    dataVal = reader[usage].ToString();

                                    // Type tests mix name matching and is-checks. BtDropDownDate
                                    // goes before the BtDropDown name match for the reason noted
                                    // in GetPageSummary, and BtMultiList fields are left as they
                                    // are.
                                    if (type.IndexOf("BtTextBox") > -1)
                                    {
                                        BtTextBox tb = (BtTextBox)ctrl11;
                                        SetTextBox(tb, dataVal);
                                    }
                                    else if (ctrl11 is BtDropDownDate)
                                    {
                                        BtDropDownDate tb = (BtDropDownDate)ctrl11;
                                        SetDate(tb, dataVal);
                                    }
                                    else if (type.IndexOf("BtDropDown") > -1)
                                    {
                                        BtDropDownList tb = (BtDropDownList)ctrl11;
                                        SetDdl(tb, dataVal);
                                    }
                                    else if (ctrl11 is BtRadioButtonList)
                                    {
                                        BtRadioButtonList tb = (BtRadioButtonList)ctrl11;
                                        SetRadioButtons(tb, dataVal);
                                    }
                                    else if (ctrl11 is BtTickBoxSet)
                                    {
                                        BtTickBoxSet tb = (BtTickBoxSet)ctrl11;
                                        SetTickBoxSet(tb, dataVal);
                                    }
                                    else if (type.IndexOf("BtMultiList") > -1)
                                    {
                                    }
                                    else if (ctrl11 is BtListBoxPermissions)
                                    {
                                        SetPermissions(ctrl11 as BtListBoxPermissions, dataVal);
                                    }
                                    else if (ctrl11 is BtDropDownUploadTypes)
                                    {
                                        BtDropDownUploadTypes tb = (BtDropDownUploadTypes)ctrl11;
                                        SetDdl(tb, dataVal);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Error, "","LoadPageFromDatabase - error loading " + e.Message + " Type:" + type + " Control:" + usage + " Value:" + dataVal);
				Utils.DebugTrace(Utils.Severity.Error, "","LoadPageFromDatabase - error loading outer=" + (ctrlOuter == null ? "?" :  ctrlOuter.ID) + " d=" + (ctrl1 == null ? "?" :ctrl1.ID));
            }
	}
		
		


		
		//	
		// GUI ELEMENT population objects
		protected void SetTextBox(BtTextBox tb, string val)
		{
			try
			{
				// A null box or a null value leaves the text unchanged; an empty string does clear
				// it.
				if (tb != null && val != null)
				{
					tb.TheText = val;
				}
			} 
			catch (Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Error, "", "ERROR SetTextBox " + e.Message);
			}
		}	
		
		protected string GetTextBoxChar(string id)
		{
			string result = "";
			try
			{
				// Returns * when no control has the id; a control of another type makes the cast
				// throw, and the error is rethrown with the id.
				BtTextBox tb = (BtTextBox)FindControl(id);
                if (tb == null) result = "*";
				else result = tb.Text;
			}
			catch (Exception e)
			{
				throw new Exception("GetTextBoxChar - Error loading screen element " + id + " " + e.Message);
			}
			return result;
		}
	
		protected void SetValidatorMessage(string id, string message)
		{
			// An empty message is ignored. A missing id throws, and the wrapped exception names
			// the id; BtMultiList controls take no message.
			if (message == "")
				return;
			try
			{
                System.Web.UI.Control ctl = FindControl(id);
                if (ctl == null)
                    throw new Exception("Cannot find " + id + " to add validator message " + message);
                if (ctl.GetType().ToString().IndexOf("BtTextBox") != -1)
                {
                    BtTextBox tb = (BtTextBox)ctl;
                    tb.MessageCode = message;
                }
                else if (ctl is BtDropDownDate)
                {
                    BtDropDownDate tb = (BtDropDownDate)ctl;
                    tb.MessageCode = message;
                }
                else if (ctl.GetType().ToString().IndexOf("BtDropDown") != -1)
                {
                    BtDropDownList tb = (BtDropDownList)ctl;
                    tb.MessageCode = message;
                }
                else if (ctl is BtRadioButtonList)
                {
                    BtRadioButtonList tb = (BtRadioButtonList)ctl;
                    tb.MessageCode = message;
                }
                else if (ctl is BtTickBoxSet)
                {
                    BtTickBoxSet tb = (BtTickBoxSet)ctl;
                    tb.MessageCode = message;
                }
                else if (ctl is BtMultiList)
                {
                }
                else if (ctl is BtListBoxPermissions)
                {
                    BtListBoxPermissions tb = ctl as BtListBoxPermissions;
                    tb.MessageCode = message;
                }
            }
            catch (Exception e)
            {
                throw new Exception("SetValidatorMessage() Error - loading screen element " + id + " " + e.Message);
            }
        }


        protected int  GetTextBoxCharAsInt(string id)
		{
			return GetTextBoxCharAsInt(id,0);
		}

		protected int  GetTextBoxCharAsInt(string id,int defaultVal)
		{
			int  result = 0;
			try
			{
				string val = GetTextBoxChar(id);
				// An empty box gives the default. A missing control gives *, which Convert cannot
				// parse, so the method throws with the id. Text 12 returns 12.
				if (val == "") result = defaultVal;
				else     result = Convert.ToInt32(val);

			}
			catch (Exception e)
			{
				throw new Exception("GetTextBoxCharAsInt - Error loading screen element " + id + " " + e.Message);
			}
			return result;
		}
		
		
		protected void SetDdl(BtDropDownList ddl, string selection)
		{
			try
			{
				if (ddl == null)
					throw new Exception("SetDdl() - error, invalid id " + ddl.ID);
				// A null selection leaves the current choice; any other string is passed to
				// TheSelectedValue as given.
				if (selection != null)
				    ddl.TheSelectedValue = selection;
			}
			catch (Exception e)
			{
				Utils.DebugTrace(Utils.Severity.Error, "", "SetDdl " + e.Message);
			}
		}	

		protected void SetPermissions(BtListBoxPermissions lb, string values)
		{
			try
			{
				if (lb == null)
					throw new Exception("SetPermissions() - error in " + Mode.PageName);
				// A null value leaves the allowed values unchanged.
				if (values != null)
					lb.AllowedValues = values;
			}
			catch (Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Error, "", "SetPermissions " + e.Message);
			}
		}	
		
		
		protected void SetDate(BtDropDownDate ddl, string date)
		{
			try
			{
				if (ddl == null)
					throw new Exception("SetDdl() - error, invalid id " + ddl.ID + " in " + Mode.PageName);
				// Text is parsed as an SQL datetime, so text outside that type's range, or
				// unparsable text, fails. An empty or null date sets the fixed date in the else
				// branch, and a failed parse sets a different fixed date in the catch.
				if (date != null && date != "")
				{
					System.Data.SqlTypes.SqlDateTime sqldt = System.Data.SqlTypes.SqlDateTime.Parse(date);
					ddl.TheDate = sqldt.Value;
				}
				else
				{
					ddl.TheDate = new DateTime(1900,1,1);
				}
			}
            catch (Exception)
            {
                ddl.TheDate = new DateTime(2000, 1, 2);
            }
        }

        protected void SetDate(BtDropDownDate ddl, DateTime date)
        {
            try
            {
                if (ddl == null)
                    throw new Exception("SetDdl() - error, invalid id " + ddl.ID + " in " + Mode.PageName);
                ddl.TheDate = date;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Error, "", "SetDate() " + e.Message);
            }
        }



		// get selection from whatever type of list
		// (does ddl or radio, but will check type of control)
		
		protected string GetSelection(string id)
		{
			
			string result = "";
			try
			{
				// Dispatches on the control's upper-cased type name: names containing BTDROPDOWN,
				// BTRADIOBUTTONLIST or BTTICKBOX are read by the matching getter. A missing
				// control, any other type or an exception gives *.
				if (this.FindControl(id) == null) 
					result = "*";
				else
					if (this.FindControl(id).GetType().ToString().ToUpper().IndexOf("BTDROPDOWN")!=-1) 
					result = GetDdlSelection(id);
					else
					if (this.FindControl(id).GetType().ToString().ToUpper().IndexOf("BTRADIOBUTTONLIST")!=-1) 
					result = GetRadioButtonSelection(id);
					else
					if (this.FindControl(id).GetType().ToString().ToUpper().IndexOf("BTTICKBOX")!=-1) 
					result = GetTickBoxSet(id);
					else
					result = "*";
			}
			catch
			{
				result = "*";
			}
			return result;
		}

		protected int GetSelectionAsInt(string id)
		{
			
			string temp = GetSelection(id);
			// Any value Utils.IsNumeric rejects becomes 0.
			if (Utils.IsNumeric(temp))
				return Convert.ToInt32(temp);
			else
				return 0;
		}
				
		
		// drop down lists
		protected string GetDdlSelection(string id)
		{
			string result = "";
            BtDropDownList ddl = (BtDropDownList)FindControl(id);
            // A missing control gives *; a list with no selected item logs a warning and gives an
            // empty string.
            if (ddl == null) return "*";
			try
			{
				if (ddl == null || ddl.SelectedItem == null)
					throw new Exception("GetDdlSelection() - error, invalid id [" + id + "] in " + Mode.PageName);
				result = ddl.SelectedItem.Value;
			}
			catch (Exception e)
			{
				Utils.DebugTrace(Utils.Severity.Warning,"","GetDdlSelection " + e.Message);
			}
			return result;
		}

		protected int  GetDDlSelectionAsInt(string id)
		{
			int  result = 0;
			try
			{
				string val = GetDdlSelection(id);
				// Unlike GetSelectionAsInt, a value Utils.IsNumeric rejects becomes 99999 rather
				// than 0.
				if (Utils.IsNumeric(val))     result = Convert.ToInt32(val);
				else     result = 99999;

			}
			catch (Exception e)
			{
				throw new Exception("GetDDlSelectionAsInt - Error loading screen element " + id + " " + e.Message);
			}
			return result;
		}

		protected DateTime GetDate(string id)
		{
			DateTime result = DateTime.Now;
			try
			{
				BtDropDownDate ddl = (BtDropDownDate)FindControl(id);
				if (ddl == null)
					throw new Exception("GetDate() - error, invalid id " + id + " in " + Mode.PageName);
				// A year of 1, which is what an unset DateTime holds, is mapped to the same fixed
				// date SetDate uses for empty input. A missing control logs an error and returns
				// the current time.
				result = ddl.Date;
				if (result.Year == 1) 
                    result = new DateTime(1900,1,1);
			}
			catch (Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Error, "", "GetDate " + e.Message);
			}
			return result;
		}


		// radio buttons
		protected void SetRadioButtons(BtRadioButtonList ddl, string selection)
		{
			try
			{
				if (ddl == null)
                    throw new Exception("Cannot find ddl");
				if (selection != null)
                    ddl.TheSelectedValue = selection;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Error, "", "SetRadioButtons " + e.Message + " id=" + ddl.ID);
            }
        }


        protected string GetRadioButtonSelection(string id)
        {
            string  result = "";
            object ctrl = FindControl(id);
            // A missing control gives *. A list with no selected item also gives *, after the null
            // access throws inside the try and is logged.
            if (ctrl == null) return "*";
            BtRadioButtonList ddl = (BtRadioButtonList)ctrl;
			try
			{
				if (ddl == null)
					result = "*";
				else
	                result = ddl.SelectedItem.Value;
			}
			catch (Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Error, "", "GetRadioButtonSelection " + e.Message + " id=" + id);
                result = "*";
			}
			return result;
		}

		protected int GetRadioButtonSelectionAsInt(string id)
		{
			int result = 0;
			try
			{
				// Any value Utils.IsNumeric rejects, and any exception, gives 0.
				string val = GetRadioButtonSelection(id);
				if (Utils.IsNumeric(val))     result = Convert.ToInt32(val);
				else					result = 0;
			}
			catch
			{
				result = 0;
			}
			return result;
		}

   		
		// tick box sets
		protected void SetTickBoxSet(BtTickBoxSet tbx, string selection)
		{

			try
			{
				if (tbx == null)
					throw new Exception("SetTickBoxSet() - error, invalid id " + tbx.ID + " in " + Mode.PageName);
				// The selection string is handed over as given, so null or empty reaches the
				// control unchanged.
				tbx.SelectedItems = selection;
			}
			catch (Exception e)
			{
				Utils.DebugTrace(Utils.Severity.Error, "", "SetTickBoxSet " + e.Message);
			}
		}	
		

		protected string GetTickBoxSet(string id)
		{
			string result = "";
			BtTickBoxSet ctrl = (BtTickBoxSet)FindControl(id);
			if (ctrl == null) return "*";
			try
			{
				if (ctrl == null)
					throw new Exception("GetTickBoxSelection() - error, invalid id " + id + " in " + Mode.PageName);
                else
                {
                    // Selected item values are joined with commas in item order: with items A, B
                    // and C where A and C are ticked the result is A,C, and none ticked gives an
                    // empty string.
                    string separator = "";
                    foreach (ListItem li in ctrl.Items)
                    {
                        if (li.Selected)
                        {
                            result = result + separator + li.Value;
                            separator = ",";
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = "*";
			}
			return result;
		}
		
		protected bool HasUserOption(string option)
		{
			// All three option checks need a current login and call straight into it.
			return CurrentLogin.HasUserOption(option);
		}

		protected bool HasClientOption(string option)
		{
			return CurrentLogin.HasClientOption(option);
		}
		
		protected bool HasSiteOption(string option)
		{
			return CurrentLogin.HasSiteOption(option);
		}
		
		// =============================
		//
		//		BROWSER COOKIE SUPPORT
		//
		// =============================
		// can compose complex values for reference

        public void ResetCookieTimeout()
        {
            // Extends the cookie by one month and re-sends it with the preferences changed so far
            // in this request.
            if (cookie != null)
            {
                cookie.Expires = DateTime.Now.AddMonths(1);
                Response.AppendCookie(cookie);
            }

        }
		public void SetBrowserPreference(string key,string val)
		{
            if(cookie == null)
            {
                cookie = new HttpCookie("RazorPrefs");
                cookie.Expires = DateTime.Now.AddMonths(1);
            }
			// Null, empty and 0 all clear the key, so GetBrowserPreference then returns an empty
			// string. A cookie created here expires in a month, and the change reaches the browser
			// only once the cookie is appended.
			if (val == null || val == "0" || val == "") 
                cookie.Values[key] = null;
			else
                cookie.Values[key] = val;
		}

		// The remembered password is kept in the cookie only as text protected by the site's machine key
		public void SetBrowserPassword(string password)
		{
			// The password is encoded as UTF-8, protected with purpose PassWord, then
			// Base64-encoded. GetBrowserPassword reverses the same steps with the same purpose, so
			// the purpose strings in both methods must match.
			SetBrowserPreference("PassWord", password == "" ? "" : Convert.ToBase64String(System.Web.Security.MachineKey.Protect(System.Text.Encoding.UTF8.GetBytes(password), "PassWord")));
		}

		public string GetBrowserPassword()
		{
			// Any failure, whether a missing or altered value or a different machine key, returns
			// an empty string, which CheckLogin treats as no stored password.
			try { return System.Text.Encoding.UTF8.GetString(System.Web.Security.MachineKey.Unprotect(Convert.FromBase64String(GetBrowserPreference("PassWord")), "PassWord")); }
			catch { return ""; }
		}

		public string GetBrowserPreference(string key)
		{
            string result = "";
            if (cookie == null)
                result = "";
            else
                if (cookie.Values[key] == null)
					result = "";
				else
					result = cookie.Values[key].ToString();
			// A missing cookie and a missing key both give an empty string, never null.
			return result;
		}

	


		public void SaveBrowserPreferences()
		{
			// force the prefs to be updated in the cookie

			if (cookie!=null)
			{
				// Unlike ResetCookieTimeout this uses 30 days; the cookie exists here whenever
				// Page_Load has run, since Page_Load creates it if absent.
				DateTime dtExpiry = DateTime.Now.AddDays(30);
				cookie.Expires = dtExpiry;
                Response.AppendCookie(cookie);
            }
		}

		protected bool IsCookieAvailable
		{
			get { return cookie != null; }
		}



		// =======================================================
		//
		//		BLOCK: SYSTEM PARAMETER SUPPORT
		//
		// =======================================================

		protected string sParameter(string arg)
		{
			return Utils.sParameter(arg);
		}

		protected int    iParameter(string arg)
		{
			return Utils.iParameter(arg);
		}

		/// <summary>
		/// Fills each control inside the form's BtTableRow rows from the system parameter named by
		/// its control id; there is no separate date branch, so types whose names contain
		/// BtDropDown all go to SetDdl.
		/// </summary>
		protected void   LoadSystemParameters()
		{
			string type = "";
			string usage = "";
			string dataVal = "";
			System.Web.UI.Control ctrlOuter = null;
			System.Web.UI.Control ctrl1 = null;
			try
			{
				if (Controls == null || Controls[0] == null)
					return;
				System.Web.UI.Control formControl = null;
				foreach (System.Web.UI.Control ct in Controls)
				{
					if ((ct!= null) && (ct is System.Web.UI.HtmlControls.HtmlForm))
						formControl = ct;
				}
				if (formControl == null)
					return;
		
				foreach(System.Web.UI.Control ctrl in formControl.Controls)
				{
					ctrlOuter = ctrl;
					if ((ctrl!= null) && (ctrl is BtTableRow))
					{
						foreach(System.Web.UI.Control ctrl11 in ctrl.Controls)
						{
							ctrl1 = ctrl11;
							if (ctrl11 is WebControl)
							{
								type = ctrl11.GetType().ToString();
								// Two backslashes in a row in the stored parameter are shown as
								// one.
								dataVal = Utils.sParameter(ctrl11.ID).Replace("\\\\","\\");
								if (type.IndexOf("BtTextBox")>-1)
								{
									BtTextBox tb = (BtTextBox)ctrl11;
									SetTextBox(tb,dataVal);
								}
								else
									if (type.IndexOf("BtDropDown")>-1)
								{
									BtDropDownList tb = (BtDropDownList)ctrl11;
									SetDdl(tb,dataVal);
								}
								else
									if (ctrl11 is BtRadioButtonList)
								{
									BtRadioButtonList tb = (BtRadioButtonList)ctrl11;
									SetRadioButtons(tb,dataVal);
								}
								else
									if (ctrl11 is BtTickBoxSet)
								{
									BtTickBoxSet tb = (BtTickBoxSet)ctrl11;
									SetTickBoxSet(tb,dataVal);
								}							
							}
						}
					}
				} 
			}
			catch (Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Error, "", "LoadPageFromDatabase - error loading " + e.Message + " Type:" + type + " Control:" + usage + " Value:" + dataVal);
				Utils.DebugTrace(Utils.Severity.Error, "","LoadPageFromDatabase - error loading outer=" + (ctrlOuter == null ? "?" :  ctrlOuter.ID) + " d=" + (ctrl1 == null ? "?" :ctrl1.ID));
			}
			
		}

		protected void   SaveSystemParameters()
		{
			// Reads each control inside the form's BtTableRow rows and writes its value to the
			// system parameter of the same id only when it differs from the stored text, so
			// unchanged fields cause no write. A control of none of the four handled kinds reads
			// as empty, which is written whenever its stored parameter is non-empty.
			string type = "";
			string usage = "";
			string dataVal = "";
			System.Web.UI.Control ctrlOuter = null;
			System.Web.UI.Control ctrl1 = null;

			try
			{
				if (Controls == null || Controls[0] == null)
					return;

				System.Web.UI.Control formControl = null;
				foreach (System.Web.UI.Control ct in Controls)
				{
					if ((ct!= null) && (ct is System.Web.UI.HtmlControls.HtmlForm))
						formControl = ct;
				}
				if (formControl == null)
					return;
		
				foreach(System.Web.UI.Control ctrl in formControl.Controls)
				{
					ctrlOuter = ctrl;
					if ((ctrl!= null) && (ctrl is BtTableRow))
					{
						foreach(System.Web.UI.Control ctrl11 in ctrl.Controls)
						{
							ctrl1 = ctrl11;
							if (ctrl11 is WebControl)
							{
								type = ctrl11.GetType().ToString();
								dataVal = "";
								if (type.IndexOf("BtTextBox")>-1)
									dataVal = GetTextBoxChar(ctrl11.ID);
								else
									if (type.IndexOf("BtDropDown")>-1)
									dataVal = GetSelection(ctrl11.ID);
								else
									if (ctrl11 is BtRadioButtonList)
									dataVal = GetSelection(ctrl11.ID);
								else
									if (ctrl11 is BtTickBoxSet)
									dataVal = GetSelection(ctrl11.ID);

								string current = Utils.sParameter(ctrl11.ID);

								if (current != dataVal)
								{
									Agent.SetSystemParameter(ctrl11.ID,dataVal);
								}
							}
						}
					}
				} 
			}
			catch (Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Error, "", "LoadPageFromDatabase - error loading " + e.Message + " Type:" + type + " Control:" + usage + " Value:" + dataVal);
                Utils.DebugTrace(Utils.Severity.Error, "", "LoadPageFromDatabase - error loading outer=" + (ctrlOuter == null ? "?" : ctrlOuter.ID) + " d=" + (ctrl1 == null ? "?" : ctrl1.ID));
			}
			
		}
	
		public string UserName
		{
			get
			{
				// The session login must exist and report itself logged in; otherwise No Login is
				// shown.
				if ((LoggedInUser != null) && LoggedInUser.IsLoggedIn)
					return LoggedInUser.UserName;
				else
					return "No Login";
			}
		}
		
		
		public string LoginPageMessageUrl
		{			
			get 
			{
				// Points to the login message page for this agent, with LicenseState always Ok
				// because LicenseExceeded always returns false.
				return  Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/LoginMessage/?AgentId=" + AgentId + "&Page=Login" 
					+ "&LicenseState=" + (LicenseExceeded ? "Exceeded" : "Ok");
			}
		}		
		
	}
}
