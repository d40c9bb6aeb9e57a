using System;
using System.Text.RegularExpressions;
using System.Configuration;
using System.IO;
using System.Data.SqlTypes;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Data;
using CalsaVia.Common;

namespace galraria.rma
{
	/// <summary>Razordesk Utils loads the LoggedInDetails</summary>
	public class Utils
	{
		// Trial functionality
		public enum Feature
		{
			Trial,
			TeeCharts,
			Uploads,
			MultiAgents,
			InboundEmail,
			TicketSchemeTT,
			TicketSchemeRMA,
			TicketSchemeFR,
			TicketSchemeSL
		}

		public enum Severity
		{
			Critical = 1,
			Error = 2,
			Warning = 3,
			Trace = 4,
			Debug = 5
		}

		private static string configFilePath = "";

		// local caches
		private static string _DomainName = "";
		private static string SitePathUrl = "";
		private static string TheSkinPath = "";
		/// <summary>
		/// This static initializer calls sParameter while the class is being set up. A failure
		/// inside it is caught there, so this field becomes the default "" rather than failing the
		/// type load.
		/// </summary>
		private static string DisableEmbeddedErrors = sParameter("DisableEmbeddedErrors").ToUpper();

		

		/// <summary>
		/// EnableLogs is read from settings only on the first WriteLogFile call. Changing the
		/// setting later has no effect until the application restarts.
		/// </summary>
		static bool EnableLogs = true;
		static bool EnableLogsSet = false;
		[ThreadStatic]
		private static bool inParameterTrace;
		private static string topPath = null;

		/// <summary>Get the version information for custom tickets, etc</summary>
		static public string VersionInfo
		{
		 	get
		 	{
		 		return ProductName + " v3.2.00.80706A";
		 	}
		}

		/// <summary>Get the product name</summary>
		static public string ProductName
		{
		 	get
		 	{
		 		return "Razordesk";
		 	}
		}

		/// <summary>Get Razordesk site information</summary>
		static public string ProductUrl
		{
		 	get
		 	{
		 		return "www.product-site.example";
		 	}
		}

		/// <summary>Get the upgrade URL</summary>
		static public string UpgradeUrl
		{
		 	get
		 	{
		 		return "www.product-site.example/product/upgrade";
		 	}
		}

		/// <summary>Get the session variable LoggedInDetails</summary>
		static public solsania.components.LoggedInDetails CurrentLogin
		{
		 	get
		 	{
		 		// This never returns null, because a fresh LoggedInDetails is built when there is
		 		// no context or session entry. The null checks in the properties below are
		 		// therefore never true.
		 		solsania.components.LoggedInDetails Login = null;
				if(HttpContext.Current!=null && HttpContext.Current.Session["LoggedInDetails"] != null)
					Login = (solsania.components.LoggedInDetails)HttpContext.Current.Session["LoggedInDetails"];
				else
					Login = new solsania.components.LoggedInDetails();

				return Login;
		 	}
		}

		/// <summary>Get name for language</summary>
		static public string LoginUserLanguage
		{
		 	get
		 	{
		 		return (CurrentLogin == null)?sParameter("DefaultLanguage","en").ToLower():CurrentLogin.Language.ToLower();
		 	}
		}

		/// <summary>Get Timezone Legend</summary>
		static public string TimeZoneLegend
		{
		 	get
		 	{
				// The legend is "T" followed by the login's TimeZone number, for example TimeZone
				// 2 gives "T2".
				return (CurrentLogin == null)?"GMT":"T" + CurrentLogin.TimeZone;
		 	}
		}

		/// <summary>Get  Override</summary>
		static public int TimeZoneOffset
		{
		 	get
		 	{
	 			// Offset in whole hours between the user's zone and the configured ServerTimeZone.
	 			// For example, a user at 3 with a server at 1 gives +2, and a missing setting
	 			// counts as 0.
	 			return (CurrentLogin == null)?0:(
					CurrentLogin.TimeZone - iParameter("ServerTimeZone")
				);
		 	}
		}
		
		/// <summary>Is the items specified in the licence booleans, setup in SetUpSession</summary>
		/// <param name="f"> Feature from the Feature enumeration</param>
		/// <returns>Is given functionality enabled?</returns>
		static public bool FeatureEnabled(Feature f, bool defaultval)
		{
			// Feature.Trial has no case here, so it always returns defaultval.
			switch(f)
			{
				case Feature.TeeCharts:
					return CalsaViaDatabase.TeeChartsEnabled;

				case Feature.MultiAgents:
					return CalsaViaDatabase.MultiAgentsEnabled;
					
				case Feature.Uploads:
					return CalsaViaDatabase.UploadSystemEnabled;
					
				case Feature.InboundEmail:
					return CalsaViaDatabase.InboundEmailEnabled;

				case Feature.TicketSchemeTT:
					return CalsaViaDatabase.SupportsTT;

				case Feature.TicketSchemeRMA:
					return CalsaViaDatabase.SupportsRMA;
				case Feature.TicketSchemeFR:
					return CalsaViaDatabase.SupportsFR;
				case Feature.TicketSchemeSL:
					return CalsaViaDatabase.SupportsSL;

				default:
					return defaultval;
			}
		}


		/// <summary>Validate timestamp, delivered from database, but wrong when not set</summary>
		/// <param name="time">Is time a "valid" non sql null datetime</param>
		/// <returns>time is a "valid" non sql null datetime</returns>
		static public bool IsValidDate(System.DateTime time)
		{
			// Any date in 1901 or earlier is treated as unset. This covers SqlDateTime.MinValue
			// (1753) and DateTime.MinValue, and such values pass through the zone shifts
			// unchanged.
			bool b = (time.Year > 1901); // hack. early dates are SQL nulls
			return b;
		}

		/// <summary>Time zone adjustments</summary>
		/// <returns>Adjusts timeStamp (stored in common time zone) to User time zone</returns>
		static public System.DateTime AdjustToUserTimeZone(System.DateTime time)
		{
			if(IsValidDate(time))
			{
				int offset = TimeZoneOffset;
				// Stored 10:00 with an offset of +2 shows as 12:00. AdjustToCommonTimeZone undoes
				// this exactly, because both use the same current-login offset.
				return time.AddHours(offset);
			}
			else
			{
				return time;
			}
		}

		/// <summary>Time zone adjustments</summary>
		/// <returns>Adjusts timeStamp (stored in users time zone) to Common time zone</returns>
		static public System.DateTime AdjustToCommonTimeZone(System.DateTime time)
		{
			if(IsValidDate(time))
			{
				int offset = TimeZoneOffset;
				return time.AddHours(-offset);
			}
			else
			{
				return time;
			}
		}

		/// <summary>Does context suppot TT scheme - added check of the enumeration</summary>
		/// <returns>Does context suppot TT scheme</returns>
		static public bool SupportsTT
		{
		 	get
		 	{return FeatureEnabled(Feature.TicketSchemeTT, false) && Contains("TT", sParameter("SupportedTicketSchemes"));
		 	}
		}

		/// <summary>Does context suppot RMA scheme - added check of the enumeration</summary>
		/// <returns>Does context suppot RMA scheme</returns>
		static public bool SupportsRMA
		{
		 	get
		 	{
				return FeatureEnabled(Feature.TicketSchemeRMA, false) && Contains("RMA", sParameter("SupportedTicketSchemes"));
		 	}
		}
		
		/// <summary>Does context suppot FR scheme - added check of the enumeration</summary>
		/// <returns>Does context suppot FR scheme</returns>
		static public bool SupportsFR
		{
		 	get
		 	{
				return FeatureEnabled(Feature.TicketSchemeFR, false) && Contains("FR", sParameter("SupportedTicketSchemes"));
		 	}
		}
		
		/// <summary>Does context suppot SL scheme - added check of the enumeration</summary>
		/// <returns>Does context suppot SL scheme</returns>
		static public bool SupportsSL
		{
		 	get
		 	{
				return FeatureEnabled(Feature.TicketSchemeSL, false) && Contains("SL", sParameter("SupportedTicketSchemes"));
		 	}
		}

		/// <summary>Is session in demo mode?</summary>
		/// <returns>Is session in demo mode?</returns>
		static public bool IsDemoMode
		{
		 	get
		 	{
				// This needs an active HttpContext with a session. Outside a request it throws.
				return (HttpContext.Current.Session["MODE"] != null ) && (HttpContext.Current.Session["MODE"].ToString().ToUpper() == "DEMO");
		 	}
		}

		/// <summary>Is session user a support agent?</summary>
		/// <returns>Is session user a support agent</returns>
		static public bool IsSupportUser
		{
		 	get
		 	{
				return (CurrentLogin.PersonType == "SUPP");
		 	}
		}
		
		/// <summary>Are we an administrator?</summary>
		/// <returns>Are we an administrator</returns>
		static public bool IsSysAdmin
		{
		 	get
		 	{
				return (CurrentLogin.AccessLevel.ToUpper() == "SYSADM");
		 	}
		}

		/// <summary>Are we "ALL"</summary>
		/// <returns>Are we "ALL"</returns>
		static public bool ProfileAllAccess
		{
		 	get
		 	{
				return (CurrentLogin.Profile.ToUpper() == "ALL");
		 	}
		}

		/// <summary>Are we "ORG"</summary>
		/// <returns>Are we "ORG"</returns>
		static public bool ProfileOrgAccess
		{
		 	get
		 	{
				return (CurrentLogin.Profile.ToUpper() == "ORG");
		 	}
		}

		/// <summary>Are we "SITE"</summary>
		/// <returns>Are we "SITE"</returns>
		static public bool ProfileSiteAccess
		{
		 	get
		 	{
				return (CurrentLogin.Profile.ToUpper() == "SITE");
		 	}
		}

		/// <summary>Are we "SELF"</summary>
		/// <returns>Are we "SELF"</returns>
		static public bool ProfileSelfAccess
		{
		 	get
		 	{
				return (CurrentLogin.Profile.ToUpper() == "SELF");
		 	}
		}

		/// <summary>Are we the primary agent?</summary>
		/// <returns>Are we the primary agent</returns>
		static public bool IsPrimaryAgent
		{
		 	get
		 	{
		 		// The primary agent is identified only by the id 100.
		 		return (solsania.components.Agent.EstablishAgentId() == 100);
		 	}
			
		}

		/// <summary>Established location of SolsaNia.xml file</summary>
		///<remarks>
		///do this inside a try catch so if no lookup available we just use the c:\Inetpub\wwwroot/
		///the configFilePath has to not be somewhere in the tree of the subsite which all stacks on the web.config and copies it down (via vlookup to /solsania.xml)
		///</remarks>
		/// <returns>location of SolsaNia.xml file</returns>
		static public string ConfigPath
		{
			get
			{
				// The result is cached in a static field for the whole application. The first
				// request decides the path for every later one, and an empty result is looked up
				// again on each call.
				if(configFilePath=="")
				{
					// do a sParameter ConfigPath first and run with thta
					if (sParameter("ConfigPath") != "")
					{
						configFilePath = sParameter("ConfigPath");
						Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General", "Explicit Config Path using web.config setting \"ConfigPath\" = " + configFilePath);
					}
					else
					{
						try
						{
							// For example, the default subfolder and default ConfigFolder map
							// "/razordesk/solsania.xml" through the current request.
							string vlookupFile = "/" + SiteSubSubfolder + "/" + sParameter("ConfigFolder", "solsania.xml");
							configFilePath = HttpContext.Current.Request.MapPath(vlookupFile);
							Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General", "Implied Config Path \"ConfigFolder\" = " + configFilePath + " (" + vlookupFile + ")");
						}
						catch
						{
							// This fallback is used when MapPath fails, for example when no
							// request is available. It builds a fixed path under the default IIS
							// root.
							configFilePath = "c:\\inetpub\\wwwroot\\" + SiteSubSubfolder + "\\" + sParameter("ConfigFolder", "solsania.xml");
							Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General", "Using Config Path \"ConfigFolder\" = " + configFilePath);
						}
					}
				}
				return configFilePath;
			}
		}
		


		/// <summary>Is the config path a valid path...does it exist</summary>
		static public bool ConfigPathIsValid
		{
			get
			{
				string fnam = ConfigPath;
				// Directory.Exists is used, so ConfigPath is expected to name a folder, even
				// though the default leaf is "solsania.xml". OpenXmlFile appends file names to it.
				if(fnam!=null && fnam!="" && Directory.Exists(fnam))
					{return true;}
				return false;
			}
			
		}

		/// <summary>Get our domain name--required for emails. No trailing slash</summary>
		/// <returns>Domain name http://www.site.com</returns>
		static public string DomainName
		{
			get
			{
				// An empty setting is never cached, so it is read again on each call.
				if(_DomainName!="") // use local cache
					return _DomainName;

				_DomainName = sParameter("SiteDomainName"); 
				return _DomainName;
			}
		}

		/// <summary>Get our site address relative to the domain. No trailing slash. Used for referencing hrefs so pages and image can be accessed</summary>
		/// <returns>Root folder</returns>
		static public string RelativeSitePath
		{
			get
			{
				if(SitePathUrl=="") // use local cache
				{
					// Only an invalid trial licence gets an absolute localhost URL. FullSitePath
					// relies on the leading "/" to decide whether to prefix DomainName.
					if(!CalsaViaDatabase.TrialLicense)
					{
						SitePathUrl = "/" + SiteSubSubfolder;
					}
					else
					{
						if (CalsaViaDatabase.TrialValid)
							SitePathUrl = "/" + SiteSubSubfolder;
						else
							SitePathUrl = "http://localhost/" + SiteSubSubfolder;
					}
				}
				return SitePathUrl;
			}
		}

		/// <summary>Get our full site path,, useful if skinning for non-standard sites</summary>
		/// <returns>Full Site Path</returns>
		static public string FullSitePath
		{
			get
			{
				string srel = RelativeSitePath;
				return (srel.StartsWith("/"))?DomainName + srel:srel;
			}
		}

		/// <summary>Get our site address relative to the domain ("subsite"). No trailing slash. Used for referencing hrefs so pages and image can be accessed</summary>
		/// <returns>Root folder</returns>
		static public string SiteSubSubfolder
		{
		 	get
		 	{
		 		return sParameter("SiteSubfolder", "razordesk");
		 	}
		}
			
		/// <summary>Subfolder of subsite. i.e. someone called .../r/ instead of /r/rma_html</summary>
		/// <returns>Setting "HtmSubSubfolder", defaulting to "rma_htm"</returns>
		static public string HtmSubSubfolder
		{
		 	get
		 	{
		 		return sParameter("HtmSubSubfolder", "rma_htm");
		 	}
		}

		/// <summary>the friendly name for skin. Written elsewhere</summary>
		/// <returns>Selected skin from licences/client/user and script</returns>
		static public string Skin
		{
			get
			{
		 		string user_skin = "";

		 		// If a Skin get override is passed, it takes precedence and is remembered
                if (HttpContext.Current.Request["ForceSkin"] != null)
				{
					string forceskin = HttpContext.Current.Request["ForceSkin"].ToString().ToUpper();
					// The value goes into a folder path and into HTML, so names with path, quote,
					// percent or ampersand characters are rejected. A name made only of dots is
					// also rejected.
					if(forceskin!="" && IsValidSkinName(forceskin))
					{
						HttpContext.Current.Session["ForceLivery"] = forceskin;
						return forceskin;
					}
				}

				// otherwise, use a session livery if set
				if(HttpContext.Current.Session["ForceLivery"]!=null)
					return HttpContext.Current.Session["ForceLivery"].ToString();


				// Otherwise use the optimal skin
		 		// use client determined livery then fall back on user-based livery
		 		solsania.components.LoggedInDetails details = CurrentLogin;
		 		if(details!=null)
		 		{
					// Favour person site, but if not available in person livery, use client (site) picked one
					if (details.UseClientLivery != "")
						user_skin = details.UseClientLivery;
					// The user livery is checked second, so it overrides the client livery
					// whenever both are set.
					if(details.UseUserLivery!="")
						user_skin = details.UseUserLivery;
		 		}

		 		// or use agent livery
                if (user_skin == "")
                {
                    object LIVERY = HttpContext.Current.Session["AgentLivery"];
                    if (LIVERY != null && LIVERY.ToString() != "")
                        user_skin = LIVERY.ToString();
                }

				if(user_skin=="")
				{
					//use skin_A by default
					user_skin = (Utils.sParameter("skin")=="")?"Skin_A":Utils.sParameter("skin");
				}
				
				return user_skin;
			}
		}

		/// <summary>Is the name usable as a single skin folder name inside /skins/</summary>
		static private bool IsValidSkinName(string name)
		{
			// Path.GetInvalidFileNameChars includes '/' and '\', so a valid name cannot leave
			// /skins/.
			return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& name.IndexOfAny(new char[] { '\'', '%', '&' }) < 0
				&& name.Trim('.') != "";
		}

		/// <summary>Returns livery folder</summary>
		/// <returns>Path to /htm/... depending on manner caching (using an =valid= relative path makes image caching smoother due to absolute forces)</returns>
		static public string SkinPath
		{
			get
			{
				TheSkinPath = RelativeSitePath
					+"/"+HtmSubSubfolder
					+"/skins/"
					+Skin;

				// RemoveExtraSlashes lowercases the whole path, so skin folders must exist in
				// lowercase on the server.
				return RemoveExtraSlashes(TheSkinPath);
			}
		}

		/// <summary>Site-wide common resources</summary>
		/// <returns>Common resources in /htm/skins/common ("," or / separated)</returns>
		static public string SkinPathCommon
		{
			get
			{
				return RemoveExtraSlashes(RelativeSitePath+"/"+HtmSubSubfolder+"/skins/common/");
			}
		}

		/// <summary>Same thing but benign. Used to make PDF navigation maps, etc</summary>
		/// <returns>Site paths</returns>
		static public string SkinPathCommonNoHttp
		{
			get
			{
				return RemoveExtraSlashes(@"/"+SiteSubSubfolder+@"/"+HtmSubSubfolder+@"/skins/common/");
			}
		}

		/// <summary>Remove duplicate slashes from url. Two Steps: (1) make http:// stato http:XXXX because http:/ was a problem, then restore it</summary>
		/// <returns>Cleaned url</returns>
		public static string RemoveExtraSlashes(string url)
		{
			url = url.ToLower().Replace("http://","http:XXXX");
			url = url.Replace("//","/").Replace("//","/").Replace("//","/");
			url = url.Replace("http:XXXX","http://");

			return url;
		}

		/// <summary>Returns HTML for accessing image in skins/common/{AREA}</summary>
		/// <param name="p"> PageCommon</param>
		/// <param name="area"> relative path</param>
		/// <param name="image"> name of image</param>
		/// <param name="attributes"> attributes. typcially alt="text", width="64", height="32"</param>
		/// <returns>HTML</returns>
		public static string ShowCommonImage(solsania.components.PageCommon p, string area, string image, string attributes)
		{
			if(p!=null)
			{
				// The page's own SkinPathCommon ends in "/", so the result still contains "//"
				// here. Browsers accept this.
				string src = p.SkinPathCommon + ((area!="")?"/"+area:"") + "/" + image;
				return "<image src=\"" + src + "\" " + attributes + "></image>";
			}
			else
			{
				string src = SkinPathCommon + ((area!="")?"/"+area:"") + "/" + image;
				return "<image src=\"" + src + "\" " + attributes + "></image>";
			}
		}


		/// <summary>Is the given string a number?</summary>
		/// <param name="s"> String</param>
		/// <returns>T/F</returns>
		static public bool IsNumeric(string s)
		{
			try
			{
				// Convert.ToInt32 returns 0 for a null string, so IsNumeric(null) is true. Empty,
				// non-digit or out-of-range text is false.
				Convert.ToInt32(s);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>Convert string to int if possible</summary>
		/// <param name="s"> String</param>
		/// <returns>As digital as possible (0 if fail)</returns>
		static public int ToInt(string s)
		{
			try
			{
				return Convert.ToInt32(s);
			 }
			 catch
			 {
				return 0;
			 }
		}

		/// <summary>Get an integer parameter from WebConfig or solsania.xml</summary>
		/// <param name="arg"> parameter name</param>
		/// <returns> parameter value</returns>
		static public int iParameter(string arg)
		{
			return iParameter(arg,0);
		}

		/// <summary>Get an integer parameter from WebConfig or solsania.xml</summary>
		/// <remarks>
		/// See manager.SystemParameter.GetSystemParameter
		/// </remarks>
		/// <param name="arg"> parameter name</param>
		/// <param name="defVal"> default value</param>
		/// <returns> parameter value or default</returns>
		static public int iParameter(string arg, int defVal)
		{
			try
			{
				// The default is passed as text, so a missing setting parses back to defVal. A
				// present but unparsable value returns 0, not defVal.
				string s =  sParameter(arg,defVal.ToString());
				int b = Convert.ToInt32(s);
				return b;
			}
			catch // diaper on corrupted entry or not found
			{
				return 0;
			}
		}

		/// <summary>Get a string parameter from WebConfig or solsania.xml</summary>
		/// <remarks>
		/// See manager.SystemParameter.GetSystemParameter
		/// </remarks>
		/// <param name="arg"> parameter name</param>
		/// <returns> parameter value</returns>
		static public string sParameter(string arg)
		{
			return sParameter(arg, "");
		}

		/// <summary>Get a string parameter from WebConfig or solsania.xml</summary>
		/// <remarks>
		/// See manager.SystemParameter.GetSystemParameter
		/// </remarks>
		/// <param name="arg"> parameter name</param>
		/// <returns> parameter value</returns>
		static public string sParameter(string arg, string defaultVal)
		{
			try 
			{
				// web.config appSettings take precedence over the solsania.xml system parameters.
				// An empty appSetting still counts as found.
				if (ConfigurationManager.AppSettings[arg] != null)
				{
					return ConfigurationManager.AppSettings[arg].ToString();
				}
				
				// otherwise, manage a lookup on the solsania.xml file using the SystemParameter class
				solsania.components.Agent.SystemParameter currentValue = solsania.components.Agent.GetSystemParameter(arg);
				if(currentValue!=null)
				{
					return currentValue.Value;
				}
				else
				{
					return defaultVal;
				}
			}

			catch
			{
				// DebugTrace writes through WriteLogFile, which calls sParameter again. A failure
				// while already tracing one is not traced again, so this cannot recurse.
				if (!inParameterTrace)
				{
					inParameterTrace = true;
					try
					{
						Utils.DebugTrace(Severity.Critical, "Warning, error loading sParameter " + arg + " - using default [" + defaultVal + "]");
					}
					finally
					{
						inParameterTrace = false;
					}
				}
				return defaultVal;
			}						
		}

		/// <summary>Convert string parameter to Boolean</summary>
		/// <param name="arg"> parameter name</param>
		/// <returns> false if not found</returns>
		static public bool bParameter(string arg)
		{
			return bParameter(arg,false);
		}

		/// <summary>Convert string parameter to Boolean</summary>
		/// <param name="arg"> parameter name</param>
		/// <param name="def"> default</param>
		/// <returns> default case insenstive</returns>
		static public bool bParameter(string arg, bool def)
		{
			string s = sParameter(arg,"").ToUpper();
			if(s=="")
				return def;
			// Only "TRUE" or "YES" in any case gives true. Any other non-empty value gives false,
			// not def.
			return (s=="TRUE" || s=="YES");
		}

		/// <summary>Get a string from the Session</summary>
		/// <param name="arg"> session name</param>
		/// <returns> session param or defaulting to a WebConfig etc if not found</returns>
		static public string sSession(string arg)
		{
			if(HttpContext.Current==null)
			{			
				return sParameter(arg);
			}
			else
			{
				// A session entry that is missing or empty falls back to the config parameter of
				// the same name.
				if(System.Web.HttpContext.Current.Session[arg]==null)
					return sParameter(arg);
				else
				{
					string s = System.Web.HttpContext.Current.Session[arg].ToString();
					if (s == "")
						s = sParameter(arg);
					return s;
				}
			}
		}

		/// <summary>Debug out to EventLog with a context severity and no log location</summary>
		/// <param name="textToAdd"> Text to output</param>
		static public void DebugTrace(Severity severity, string textToAdd)
		{
			DebugTrace((int)severity, "", textToAdd);
		}

		/// <summary>Debug out to EventLog with a context severity and a log location</summary>
		/// <param name="textToAdd"> Text to output</param>
		static public void DebugTrace(Severity severity, string logName, string textToAdd)
		{
			// Debug is dropped both here and in the int overload, so the Debug case in the switch
			// below is never reached.
			if(severity==Severity.Debug){return;} // switch it off here
			DebugTrace((int)severity, logName, textToAdd);
		}

		/// <summary>Debug out to EventLog with a numeric severity and a log location</summary>
		/// <param name="textToAdd"> Text to output</param>
		static public void DebugTrace(int severity, string logName, string textToAdd)
		{
			if(severity==5){return;} // debug doesn't log even on file because it causes accumulation of immaterial items

			try
			{
				switch(severity)
				{
					case ((int)Severity.Critical):
					{
						// Critical and Error always go to "Errors" and also to logName when one is
						// given. Warning and Trace are written only when a logName is given.
						if(logName!="")
							WriteLogFile(logName, "Critical Error: " + textToAdd);
						WriteLogFile("Errors", "Critical ERROR: " + textToAdd);
						// Without DisableEmbeddedErrors=TRUE, the message is written into the page
						// output as an HTML comment, so it becomes visible in the page source.
						if(DisableEmbeddedErrors!="TRUE" && HttpContext.Current!=null)
						{
							HttpContext.Current.Response.Write("\n<!-- Critical Error: " + textToAdd + " -->");
						}
						break;
					}

					case ((int)Severity.Error):
					{
						if(logName!="")
							WriteLogFile(logName, "Error: " + textToAdd);						
						WriteLogFile("Errors", "ERROR: " + textToAdd);
						if(DisableEmbeddedErrors!="TRUE" && HttpContext.Current!=null)
						{
							HttpContext.Current.Response.Write("\n<!-- Error: " + textToAdd + " -->");
						}
						break;
					}

					case ((int)Severity.Warning):
					{
						if(logName!="")
							WriteLogFile(logName, "WARNING: " + textToAdd);
						break;
					}

					case ((int)Severity.Trace):
					{
						if (logName != "")
							WriteLogFile(logName, "TRACE: " + textToAdd);
						break;
					}

					case ((int)Severity.Debug):
					{
						if(logName=="")
							logName = "Debug Trace";
						WriteLogFile(logName, "DEBUG: " + textToAdd);
						break;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>Compact version of elapsed time for web display</summary>
		/// <param name="t"> Timespan</param>
		/// <returns>A number followed by s(econd) m(inute) h(our) or d(ay).. limit 2 chars</returns>
		static public string ShowCompactElapsedTime(TimeSpan t)
		{
			string q = "";
			// For example, 0d 0h 0m 45s gives "45 secs", 1h 5m gives "1h 5m", and 2d 0h gives
			// "2d". Only the two largest units are shown, and the lower one is left out when it is
			// zero.
			if (t.Days == 0 && t.Hours == 0 && t.Minutes < 1)
			{
				q = t.Seconds + "<small>&nbsp;secs</small> ";
			}
			else if (t.Days == 0 && t.Hours < 1)
			{
				q = t.Minutes + "<small>m</small>&nbsp;" + ( (t.Seconds!=0)? (t.Seconds + "<small>s</small>"):"");
			}
			else if (t.Days < 1)
			{
				q = t.Hours + "<small>h</small>&nbsp;" + ( (t.Minutes!=0)? (t.Minutes + "<small>m</small>"):"");
			}
			else
			{
				q = t.Days + "<small>d</small>&nbsp;" + ((t.Hours!=0)? (t.Hours + "<small>h</small>"):"");
			}
			return q;
		}

		/// <summary>Compact version of elapsed time for web display</summary>
		/// <param name="d"> Days</param>
		/// <param name="h"> Hours</param>
		/// <param name="m"> Minutes</param>
		/// <returns>A number followed by s(econd) m(inute) h(our) or d(ay).. limit 2 chars</returns>
		static public string ShowCompactElapsedTime(int d, int h, int m)
		{
			TimeSpan t = new TimeSpan(d,h,m,0);
			return ShowCompactElapsedTime(t);
		}
	
		/// <summary>
		/// Gimmick methods that claims to show better timestamps (why we went back to original)
		/// </summary>
		static public string ShowCompactDate(DateTime d)
		{
			string q = "";
			// For example, a date 23 hours ago on the previous calendar day still shows only the
			// time, because whole elapsed days are checked, not the calendar date.
			if ((System.DateTime.Now - d).Days == 0)
			{
				q = d.ToShortTimeString().Replace(" ","&nbsp;");
			}
			else if (d.Year == System.DateTime.Now.Year)
			{
				q = d.ToString("MMM") + "&nbsp;" + d.ToString("dd");
			}
			else
			{
				q = d.ToString("MM/dd/yy").Replace(" ","&nbsp;");
			}
			return q;
		}

		/// <summary>Write to the Lifecycle history file (by account number) of the user
		/// Called by LifecycleDetails.cs in Current Ticket (view ticket) page
		/// </summary>
		/// <param name="accountNumber"> Account Number of User, i.e., "06061234"</param>
		/// <param name="textToAdd"> Text to add to log</param>
		static public void WriteLifecycleHistory(string accountNumber, string textToAdd)
		{
			// create folders for lifecycle logs ... 'LifeCycle' is a subfolder of EventLogPath
			//
         	string lifecycleLogFolder = sParameter("EventLogPath") + Path.DirectorySeparatorChar + "LifeCycle" + Path.DirectorySeparatorChar;
			// Directory creation here is outside the try, so a bad EventLogPath throws to the
			// caller, while write failures are swallowed.
			if (! Directory.Exists(lifecycleLogFolder))
			{
				Directory.CreateDirectory(lifecycleLogFolder);
			}
			
			// The path already ends in "\", so this leaves a doubled separator, which Windows
			// tolerates. accountNumber goes straight into the file name.
			string fileNameAndPath = lifecycleLogFolder + Path.DirectorySeparatorChar + accountNumber + ".txt";
			
			DateTime t = System.DateTime.Now;
			string ts = t.ToShortDateString() + " " + t.ToShortTimeString(); 
			try
			{
				using (FileStream fs = new FileStream(fileNameAndPath, FileMode.Append, FileAccess.Write, FileShare.None))
				{
					StreamWriter sw = new StreamWriter(fs);
					if (textToAdd != "")
					{
						sw.Write ("\r\n" + ts + " " + textToAdd);
					}
					else
					{
						sw.Write ("\r\n");
					}
					sw.Flush();
					sw.Close();
				}
			}
			catch
			{
			}
		}

		/// <summary>Reads the Lifecycle history file (by account number)
		/// Called by LifecycleDetails.cs in Current Ticket (view ticket) page
		/// </summary>
		/// <param name="accountNumber"> Account Number of User, i.e., "06061234"</param>
		/// <returns>History text, empty if it could not be read</returns>
		static public string LifecycleHistory(string accountNumber)
		{
			string lifecycleLogFolder = sParameter("EventLogPath") + Path.DirectorySeparatorChar + "LifeCycle" + Path.DirectorySeparatorChar;
			string fileNameAndPath = lifecycleLogFolder + Path.DirectorySeparatorChar + accountNumber + ".txt";

			string LifecycleHistory = "";
			try
			{
				// FileShare.None means a read that happens during a write fails, and the caller
				// then gets "".
				using (FileStream fs = new FileStream(fileNameAndPath, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					StreamReader sr = new StreamReader(fs);
					LifecycleHistory = sr.ReadToEnd();
				}
			}
			catch
			{
			}
			return LifecycleHistory;
		}

		/// <summary>Write to log file (by log name) formatted datestamp.
		/// This method will create a subdirectory for each value name passed in.
		/// Filename always is a date (e.g., 01-30-2004)
		/// </summary>
		/// <param name="textToAdd"> Text to add to log</param>
        static public void WriteLogFile(string logName, string textToAdd)
        {
            try
            {
                #region | checks log settings

                if (!EnableLogsSet)
                {
                    // A missing or any other value leaves logging on. Only FALSE or NO turn it
                    // off.
                    if (sParameter("EnableLogs").ToUpper() == "FALSE" || sParameter("EnableLogs").ToUpper() == "NO")
                    {
                        EnableLogs = false;
                    }
                    EnableLogsSet = true;
                }

                if (!EnableLogs)
                {
                    return;
                }
                
                #endregion

                #region | check/create the log files directory

                try
                {
                    // topPath is cached once it is set. A later change to EventLogPath is ignored
                    // until restart.
                    if (topPath == null || topPath == "")
                    {
                        topPath = Utils.sParameter("EventLogPath", @"c:\Razordesk Logs");

                        if (!Directory.Exists(topPath))
                            Directory.CreateDirectory(topPath);
                    }
                }
                catch
                {
                    throw new Exception("Unable to create log folder at " + topPath + ". Check settings in web.config");
                }

                if (topPath == null || topPath == "")
                {
                    return;
                }

                #endregion

                #region | check/create the writable subdirectory for the log

                string logDir = topPath + Path.DirectorySeparatorChar + logName;

                try
                {
                    if (!Directory.Exists(logDir))
                    {
                        Directory.CreateDirectory(logDir);
                    }
                }
                catch
                {
                    throw new Exception("Unable to create log folder at " + logDir + ". Check settings in web.config");
                }

                DateTime t = System.DateTime.Now;
                // The file name comes from the server culture's short date. For example,
                // "01/30/2004" becomes "01-30-2004.log", so the naming changes if the culture
                // changes.
                string nowFile = logDir + Path.DirectorySeparatorChar + t.ToShortDateString().Replace("/", "-").Replace(@"\", "-") + ".log";
                
                // The "u" format is a sortable universal pattern, but it is applied to local time
                // with no conversion.
                string ts = t.ToString("u");
                try
                {
					// Concurrent writers to the same log throw on this exclusive open, and those
					// entries are silently lost.
					using (FileStream fs = new FileStream(nowFile, FileMode.Append, FileAccess.Write, FileShare.None)) // goes into logName directory
					{
						StreamWriter sw = new StreamWriter(fs);
						if (textToAdd != "")
						{
							sw.Write ("\r\n" + ts + " " + textToAdd);
						}
						else
						{
							sw.Write ("\r\n");
						}
						sw.Flush();
						sw.Close();
					}
                }
                catch
                {
                }

                #endregion
            }
            catch (Exception ex)
            {
                // throw it again but make some sense of where it came from
                throw new Exception("WriteLogFile. " + ex.Message);
            }
        }

		/// <summary>
		///  Does State 's2' exist in '1,2,3,4...'
		/// </summary>
		/// <param name="s1"> 1</param>
		/// <param name="s2"> 2</param>
		/// <returns> is string found in comma list, if found</returns>
		static public bool Contains(string s1, string s2)
		{
			// All spaces are removed from the list only, not from s1. Wrapping both in commas
			// makes "TT" match only a whole entry. For example, "RMA, TT" matches "TT" but "TTX"
			// does not.
			s2 = s2.Replace(" ","");
			if(s2=="")
			{return false;}
			else
			{
				return	(("," + s2 + ",").IndexOf("," + s1 + ",") == -1)?false:true;
			}
		}

		/// <summary>
		/// Determine if History line startus with special program value
		/// This should be constant across the system.
		/// Called by TicketListofDetails.cs
		/// </summary>
		/// <param name="History"> History worth of values</param>
		/// <param name="State"> State value to look for at the start of a line</param>
		/// <returns>1 if found 0 if not, in History</returns>
		static public bool TicketContainsState(string History, string State)
		{
			bool contains = false;
			// State is used as a regex pattern unescaped, so characters such as '.' or '(' in it
			// are treated as regex syntax.
			Regex testState = new Regex("(^|\\x0a|\\x0d)" + State);

			if(testState.IsMatch(History))
			{
				contains = true;
			}
			return contains;

		}

		/// <summary>
		/// Open an Xml File and return a data set (used by Item Categorization)
		/// </summary>
        /// <param name="file">Xml file to open</param>
		/// <param name="outerTag">Named tag to body-check against (defaults to "domain")</param>
		/// <returns>The DataView for the Xml file</returns>
		static public DataView OpenXmlFile(string file, string outerTag)
		{
			// Create a DataView that represents the data set
			DataView	View = null;

			try
			{
				// Create a data set
				string fullPath = Utils.ConfigPath ;
				if (! fullPath.EndsWith (Convert.ToString (Path.DirectorySeparatorChar)))
					fullPath += Path.DirectorySeparatorChar;

				DataSet ds = new DataSet();
				ds.ReadXml(fullPath + file);

				// In case something is wrong with this
				if (ds.HasErrors == true)
				{
					throw new Exception ("The Xml " + file + " file has errors");
				}

				// Transfer the data set to the DataView
				View = new DataView(ds.Tables[outerTag == "" ? "domain" : outerTag]);
			}
			catch (Exception)
			{
				throw new Exception ("Unable to open " + file + " in OpenXmlFile");
			}

			return View;
		}

		/// <summary>Switch tabpane to ticket list mode and filter contains CallId</summary>
		/// <param name="CallId">call id to filter for</param>
		static public void launchTicket(string CallId)
		{
			string url = ((solsania.components.PageCommon)HttpContext.Current.Handler).SkinPath + "/tabpane.aspx";

			// CallId is concatenated into the URL and into a JavaScript string without encoding,
			// so it must already be URL- and script-safe.
			string redirect = url + "?tab_sel=Tickets&CallId=" + CallId;
			redirect+=Utils.UrlTickArg(); // Always refresh
			HttpContext.Current.Response.Write("<script language=\"JavaScript\" type=\"text/JavaScript\">\n");
			HttpContext.Current.Response.Write("<!--\n");
			HttpContext.Current.Response.Write("self.top.location=\"" + redirect + "\"\n");	
			HttpContext.Current.Response.Write("//-->\n");
			HttpContext.Current.Response.Write("</script>\n");
		}

		/// <summary>Switch tabpane to ticket list mode and filter contains CallId</summary>
		/// <param name="TicketFilter">ticket filter specification</param>
		/// <param name="Organisation">Organisation to filter for</param>
		/// <param name="Customer">Customer to filter for</param>
		/// <param name="Person">Person to filter for</param>
		static public void launchTicketListWithQuery(solsania.components.PageMode pm, string TicketFilter, string Organisation, string Customer, string Person)
		{
			// Any argument that is null or empty falls back to the page's DbKeys value.
			if(Organisation==null || Organisation=="")
				Organisation = pm.DbKeys.Organisation.ToString();
			if(Customer==null || Customer=="")
				Customer = pm.DbKeys.Customer.ToString();
			if(Person==null || Person=="")
				Person = pm.DbKeys.Person.ToString();

			string redirect = pm.PageContext.SkinPath + "/tabpane.aspx?tab_sel=Tickets";
			redirect += (Organisation!="")?"&Organisation=" + Organisation:"";
			redirect += (Customer!="")?"&Customer=" + Customer:"";
			redirect += (Person!="")?"&Person=" + Person:"";
			redirect += (TicketFilter!="")?"&TicketFilter=" + TicketFilter:"";
			redirect+=Utils.UrlTickArg(); // Always refresh

			HttpContext.Current.Response.Write("<script language=\"JavaScript\" type=\"text/JavaScript\">\n");
			HttpContext.Current.Response.Write("<!--\n");
			HttpContext.Current.Response.Write("self.top.location=\"" + redirect + "\"\n");	
			HttpContext.Current.Response.Write("//-->\n");
			HttpContext.Current.Response.Write("</script>\n");
			// Response.End stops the page here, unlike launchTicket, which lets processing
			// continue.
			HttpContext.Current.Response.End();			
		}

		/// <summary>Generate a random pronounceable password of consonants, vowels and digits</summary>
		static public string RandomPassword(){
			string password = "";   /* Return variable set to blank at first  */

			string Vowels = "AEU";
			string Consonants = "BCDFGHJKLMNPRSTVWZ";
			string Numbers = "23456789";

			using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
			{
				// Multiplying by Length-1 and rounding with Convert.ToInt32 means the last
				// character is picked only half as often as others. For example, with 3 vowels the
				// index is from 0 to 2, and 2 needs a value of at least 0.75.
				password += Consonants.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Consonants.Length-1)),1).ToString();
				password += Vowels.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Vowels.Length-1)),1).ToString();
				password += Consonants.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Consonants.Length-1)),1).ToString();
				password += Vowels.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Vowels.Length-1)),1).ToString();
				password += Consonants.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Consonants.Length-1)),1).ToString();
				password += Numbers.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Numbers.Length-1)),1).ToString();
				password += Numbers.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Numbers.Length-1)),1).ToString();
				password += Consonants.Substring(Convert.ToInt32(NextSecureDouble(rand)*(Consonants.Length-1)),1).ToString();
			}

			return password;
		}

		/// <summary>Random value in [0,1) from a cryptographic generator</summary>
		static private double NextSecureDouble(RandomNumberGenerator rand)
		{
			byte[] bytes = new byte[4];
			rand.GetBytes(bytes);
			// This divides by 2^32 rather than uint.MaxValue, so the result is always below 1.0
			// and never exactly 1.
			return BitConverter.ToUInt32(bytes, 0) / ((double)uint.MaxValue + 1.0);
		}

		/// <summary>Return number of words in text</summary>
		/// <param name="text">text to interrogate</param>
		static public int CountWords(string text)
		{
			string strRegex = @"\b(\S+)\b"; 
			Regex re = new Regex(strRegex, RegexOptions.IgnoreCase);
			MatchCollection mc = re.Matches(text);
			return mc.Count;
		}

		/// <summary>Simple and certainly not THE most rigourous analysis</summary>
		/// <param name="address">email addy</param>
		/// <returns>email addy look liek an emailer addy or not</returns>
		static public bool ValidEmailAddress(string address)
		{
			// This only checks for a minimum length of 6 and the presence of '@' and '.'. Their
			// order is not checked.
			if(address.Length<6)return false;
			if(address.IndexOf("@")==-1)return false;
			if(address.IndexOf(".")==-1)return false;
			return true;
		}

		/// <summary>Add current DateTime to url Query to force refresh (will always consider readjusting to obey time spec if any)</summary>
		static public string UrlTickArg()
		{
			// Ticks change every 100 ns, so each call produces a new URL and caches are bypassed.
			return "&DtTm=" + DateTime.Now.Ticks;
		}
		
		/// <summary>Url for inserting a new standard ticket</summary>
		/// <returns>Relative url, empty when not logged in</returns>
        static public string NewTicketUrl
        {
            get
            {
                return CurrentLogin.IsLoggedIn ? "../tickets/viewTicketPane_Standard.aspx?Mode=Insert&organisation=" + CurrentLogin.ClientId + "&customer=" + CurrentLogin.SiteId + "&person=" + CurrentLogin.PersonId : "";
            }
        }

		/// <summary>Url for inserting a new RMA ticket</summary>
		/// <returns>Relative url, empty when not logged in</returns>
        static public string NewRMAUrl
        {
            get
            {
                return CurrentLogin.IsLoggedIn ? "../tickets/viewTicketPane_Rma.aspx?Mode=Insert&organisation=" + CurrentLogin.ClientId + "&customer=" + CurrentLogin.SiteId + "&person=" + CurrentLogin.PersonId : "";
            }
        }

		/// <summary>Convert Cents to Money</summary>
		/// <param name="c">cents</param>
		/// <returns>200 to 2.00</returns>
		static public string DisplayMoney(long c)
		{
			// The grouping and decimal marks follow the current culture. For example, 123456 gives
			// "1,234.56" under en-GB.
			return String.Format("{0:#,##0.00}",(double)((double)c/100.0));
		}

		/// <summary>Convert Cents to Money</summary>
		/// <param name="c">cents</param>
		/// <returns>200 to £2.00</returns>
		static public string DisplayMoneyWithCurrency(long c)
		{
			return '£' + String.Format("{0:#,##0.00}",(double)((double)c/100.0));
		}
	}
}
