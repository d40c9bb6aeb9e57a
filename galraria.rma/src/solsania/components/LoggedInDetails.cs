/*
 * Holds the profile of the signed-in person and keeps one such object per web session, or in a
 * process-wide table when there is no HTTP context. AttemptLogin checks credentials through
 * UserDatabase, loads the details, checks LoginLease for a free login and then stores the result
 * through the CurrentLogin setter. That setter only replaces an existing logged-in object when the
 * PersonId matches. The Language and TimeZone getters fall back from the user's own value to the
 * site's, then the client's, then a default. PasswordReminder loads the same details to email a
 * user their stored password.
 */
using System;
using System.Diagnostics;

namespace solsania.components
{
	/// <summary>
	/// Summary description for LoggedInDetails.
	/// </summary>
	[Serializable] public class LoggedInDetails : CalsaVia.Interfaces.ILoggedInDetails
	{
		#region Private Variables
		private string _personType;
		private bool _enabled;
		private bool _deleted;
		/// <summary>
		/// Personal time zone; the TimeZone getter treats 99 as "pass to the site value", while a
		/// new object holds 0 and so returns 0 without falling back.
		/// </summary>
		private int _timeZone;
		private int _clientTimeZone;
		private int _siteTimeZone;
		private int _agentId;
		private int _clientId;
		private int _siteId;
		private int _personId;
		/// <summary>
		/// Set by AttemptLogin when a SYSADM user signs in with no login lease free, in place of
		/// refusing the login.
		/// </summary>
		private bool _restricted;
		#endregion

		#region Public Properties
		public bool Restricted				{ get { return _restricted; }			set { _restricted = value;  }  }
		public string IpAddress				{ get { return _ipAddress; } 			set { _ipAddress = value; } }
		public string UserName				{ get { return _userName; } 			set { _userName = value; } }
		public string RealName				{ get { return _realName; } 			set { _realName = value; } }
		public string Password				{ get { return _password; } 			set { _password = value; } }
		public int AgentId					{ get { return _agentId; }				set { _agentId = value; } }	
		public int ClientId					{ get { return _clientId; } 			set { _clientId = value; } }
		public int SiteId					{ get { return _siteId; } 				set { _siteId = value; } }
		public int PersonId					{ get { return _personId; } 			set { _personId = value; } }
		public string AccessLevel			{ get { return _accessLevel; } 			set { _accessLevel = value; } }
		public string Profile				{ get { return _profile; } 				set { _profile = value; } }
		public string PersonType			{ get { return _personType; } 			set { _personType = value; } }
		public string ProfileLegend			{ get { return _profileLegend; }		set { _profileLegend = value; } }
		public string EmailAddress			{ get { return _emailAddress; }			set { _emailAddress = value; } }
		public string ClientName			{ get { return _clientName; }			set { _clientName = value; } }
		public string SiteName				{ get { return _siteName; }				set { _siteName = value; } }
		public string ClientLanguage		{ get { return _clientLanguage; }		set { _clientLanguage = value; } }
		public string UseClientLogo			{ get { return _useClientLogo; }		set { _useClientLogo = value; } }
		public string UseClientLivery		{ get { return _useClientLivery; }		set { _useClientLivery = value; } }
		public string UseSiteLogo			{ get { return _useSiteLogo; }			set { _useSiteLogo = value; } }
		public string UseSiteLivery			{ get { return _useSiteLivery; }		set { _useSiteLivery = value; } }
		public string UseUserLivery			{ get { return _useUserLivery; }		set { _useUserLivery = value; } }
		public string SiteLanguage			{ get { return _siteLanguage; }			set { _siteLanguage = value; } }
		public int  ClientTimeZone			{ get { return _clientTimeZone; }		set { _clientTimeZone = value; } }
		public int  SiteTimeZone			{ get { return _siteTimeZone; }			set { _siteTimeZone = value; } }
		/// <summary>
		/// The three option strings are stored upper-cased on assignment, so later lookups through
		/// the Has*Option methods see upper-case text.
		/// </summary>
		public string UserOptions			{ get { return _userOptions; }			set { _userOptions = value.ToUpper(); } }
		public string ClientOptions			{ get { return _clientOptions; }		set { _clientOptions = value.ToUpper(); } }
		public string SiteOptions			{ get { return _siteOptions; }			set { _siteOptions = value.ToUpper(); } }
		public bool IsEnabled				{ get { return _enabled; }				set { _enabled = value; } }
		public string Language				
		{ 
			get 
			{ 
				// Resolution order: an empty or null own value goes straight to the configured
				// default, while "default" in any case defers to site, then client, then the
				// configured default. Example: own "Default", site "FR" gives "fr"; own "De" is
				// returned unchanged, not lower-cased.
				if (_language == null || _language == "") 
				{				
					return galraria.rma.Utils.sParameter("DefaultLanguage", "en");
				}
				if (_language.ToLower() != "default") 
				{
					return _language;
				}
				if (SiteLanguage.ToLower() != "default") 
				{
					return SiteLanguage.ToLower();
				}
				if (ClientLanguage.ToLower() != "default") 
				{
					return ClientLanguage.ToLower();
				}
				return galraria.rma.Utils.sParameter("DefaultLanguage", "en");
			}
			set { _language = value; }
		}		
		public int TimeZone		
		{ 
			get 
			{ 
				// Example: own 99, site 99, client 2 gives 2; all three 99 gives 0.
				if (_timeZone != 99) 
				{
					return _timeZone;
				}
				if (SiteTimeZone != 99) 
				{
					return SiteTimeZone;
				}
				if (ClientTimeZone != 99) 
				{
					return ClientTimeZone;
				}
				return 0;
			}				
			set { _timeZone = value; } 
		}
		public bool IsDeleted { get { return _deleted; } set { _deleted = value; } }
		/// <summary>
		/// A new object made with the parameterless constructor has AccessLevel "NOLOGIN", so it
		/// counts as signed out.
		/// </summary>
		public bool IsLoggedIn { get { return AccessLevel != "NOLOGIN"; } }
		public void SetExtraField(string key,string value)
		{
			// Overwrites any earlier value for the same key.
			_extraDetails[key] = value;
		}
		public string GetExtraField(string key)
		{
			// A missing key reads as null from a Hashtable, so absent keys give "". A stored value
			// that is not a string gives null through the as cast.
			if (_extraDetails != null) 
			{
				if (_extraDetails[key]!=null) 
				{
					return _extraDetails[key] as string;
				}
			}
			return "";
		}
		#endregion
		private string _userName = "";
		private string _password = "";
		private string _realName = "";
		private string _accessLevel = "";
		private string _profile = "";
		private string _profileLegend = "";
		private string _language =	"";
		private string _emailAddress = "";
		private string _ipAddress = "";

		private string _useClientLogo		= "";
		private string _useClientLivery		= "";
		private string _useSiteLogo			= "";
		private string _useSiteLivery		= "";
		private string _useUserLivery		= "";
		private string _clientName			= "";
		private string _siteName			= "";
		private string _clientLanguage		= "";
		private string _siteLanguage		= "";

		private string _userOptions			= "";
		private string _clientOptions		= "";
		private string _siteOptions			= "";

		/// <summary>
		/// Static, so one table is shared by every caller in the process whenever
		/// HttpContext.Current is null.
		/// </summary>
		[NonSerialized] static System.Collections.Hashtable fallbackSession;


		/// <summary>
		/// The copy constructor assigns this same reference, so a copy and its source see each
		/// other's extra fields.
		/// </summary>
		private System.Collections.Hashtable _extraDetails = new System.Collections.Hashtable();

		public bool HasUserOption(string option)
		{
			// Signed-out details always answer false, whatever the option strings hold; otherwise
			// the answer comes from Utils.Contains against the upper-cased UserOptions.
			if (IsLoggedIn) 
			{
				return galraria.rma.Utils.Contains(option,UserOptions);

			}
			return false;
		}

		public bool HasClientOption(string option)
		{
			if (IsLoggedIn) 
			{
				return galraria.rma.Utils.Contains(option,ClientOptions);
			}
			return false;
		}
		public bool HasSiteOption(string option)
		{
			if (IsLoggedIn) 
			{
				return galraria.rma.Utils.Contains(option,SiteOptions);
			}
			return false;
		}
		public string UserSummaryHtml
		{
			get 
			{
				if (IsLoggedIn) 
				{
					// Example: RealName "Real", UserName "user", ProfileLegend "Legend" gives
					// "Welcome Real (user) Legend".
					return "Welcome " + RealName + " (" + UserName + ") " + ProfileLegend;
				}
				return "No user logged in";
			}
		}

		public static LoggedInDetails CurrentLogin								
		{ 
			get 
			{
				// With no HTTP context, reads and writes go to the static fallback table, created
				// on first use.
				if (System.Web.HttpContext.Current == null) 
				{
					if (fallbackSession == null) 
					{
						fallbackSession = new System.Collections.Hashtable();
					}
					return (LoggedInDetails)(fallbackSession["LoggedInDetails"]);
				}
				return (LoggedInDetails)System.Web.HttpContext.Current.Session["LoggedInDetails"];
			}	
			set 
			{ 
				// The fallback path stores any value, with none of the PersonId checks that the
				// session path applies.
				if (System.Web.HttpContext.Current == null) 
				{
					if (fallbackSession == null) 
					{
						fallbackSession = new System.Collections.Hashtable();
					}
					fallbackSession["LoggedInDetails"] = value;
				}
				else 
				{
					// Assigning null always clears the session entry, which is the only way to
					// sign a different person in over a logged-in one.
					if (value == null) 
					{
						System.Web.HttpContext.Current.Session["LoggedInDetails"] = null;
					} 
					else 
					{
						// A non-null value replaces the session entry only when nothing is stored,
						// the stored details are signed out, or the PersonIds match. Example:
						// stored PersonId 5 with AccessLevel "ADMIN" and new PersonId 7 leaves 5
						// in place with no error.
						if (CurrentLogin == null || CurrentLogin.AccessLevel == "NOLOGIN") 
						{
							System.Web.HttpContext.Current.Session["LoggedInDetails"] = value;
						} 
						else 
						{
							if (CurrentLogin.PersonId == value.PersonId)
							{
								System.Web.HttpContext.Current.Session["LoggedInDetails"] = value;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds signed-out details with AccessLevel "NOLOGIN".
		/// </summary>
		public LoggedInDetails()
		{
			UserName = "";
			Password = "";
			AccessLevel = "NOLOGIN";
			IsEnabled = false;	
			RealName = "No Login";
		}
		/// <summary>
		/// The _pr argument becomes AccessLevel and RealName starts as the user name. The object
		/// then registers itself as CurrentLogin, subject to the setter's PersonId rule.
		/// </summary>
		public LoggedInDetails(int clientId,int siteId,int personId,string _uname,string _pwd,string _pr, bool _en)
		{
			UserName = _uname;
			Password = _pwd;
			AccessLevel = _pr;
			IsEnabled = _en;
			IsDeleted = false;
			RealName = UserName;
				
			_clientId = clientId;
			_siteId = siteId;
			_personId = personId;

			CurrentLogin = this;
		}
	
		/// <summary>
		/// Copies fields one by one without calling the public constructors, so the copy is not
		/// stored as CurrentLogin.
		/// </summary>
		protected LoggedInDetails(LoggedInDetails copy)
		{
			this._userName = copy._userName;
			this._password = copy._password;
			this._realName = copy._realName;
			this._profile = copy._profile;
			this._accessLevel = copy._accessLevel;
			this._profileLegend = copy._profileLegend;
			this._enabled = copy._enabled;
			this._deleted = copy._deleted;
			this._language = copy._language;
			this._timeZone = copy._timeZone;
			this._emailAddress = copy._emailAddress;
			
			this._clientId = copy._clientId;
			this._siteId = copy._siteId;
			this._personId = copy._personId;

			this._clientName = copy._clientName;
			this._siteName = copy._siteName;

			this._clientTimeZone = copy._clientTimeZone;
			this._siteTimeZone = copy.SiteTimeZone;
			this._clientLanguage = copy._clientLanguage;
			this._siteLanguage = copy._siteLanguage;
			this._useClientLogo = copy._useClientLogo;
			this._useClientLivery = copy._useClientLivery;
			this._useSiteLogo	 = copy._useSiteLogo;
			this._useSiteLivery	 = copy._useSiteLivery;

			this._userOptions = copy._userOptions;
			this._clientOptions = copy._clientOptions;
			this._siteOptions = copy._siteOptions;
			
			this._personType = copy._personType;	
			this._extraDetails = copy._extraDetails;
		}


		/// <summary>
		/// Returns true when the email goes out. Every failure (no database, unknown user, no
		/// details, no email address, "NOTSENT" from SendMessage) surfaces as an exception with a
		/// user-facing message.
		/// </summary>
		public static bool PasswordReminder(int agent_id,string uName)
		{
			bool bResult=true;

			try 
			{
				// Get a DB connection ready.
				UserDatabase	userDb			= new UserDatabase();
				if (!userDb.OpenDatabase()) 
				{
					throw new Exception("No database, please check settings");
				}
				try
				{

				// Check that the uName provided is found in the system so
				// we can get the ID of the person so we can call the login logic

				int pid = userDb.GetPersonId(uName);

				// A PersonId of 0 means the lookup found no one.
				if (pid==0) 
				{
					throw new Exception("The Username provided was not found or has been disabled");
				}

				LoggedInDetails ld = userDb.GetLoginDetails(agent_id,pid);

				if (ld == null) 
				{
					throw new Exception("The Username provided was not found or has been disabled");
				}

				if (ld.EmailAddress == "") 
				{
					throw new Exception("This User has no email address to send the reminder to");
				}

				// now use the send mail class
				SendEmail em = new SendEmail("100",ld.Language,ld.EmailAddress);
				em.Arg1 = ld.RealName;
				em.Arg2 = ld.Password;
				string result = em.SendMessage();

				if (result=="NOTSENT") 
				{
					throw new Exception("We were unable to send a password reminder to this user");
				}
				}
				finally
				{
					// Runs whether the reminder succeeds or throws, so the connection opened above
					// is closed on every path after OpenDatabase succeeds.
					userDb.CloseDatabase();
				}
			}
			catch (Exception)
			{
				throw;
			}
			return bResult;
		}
		public static bool Moo() 
		{
			return true;
		}

		/// <summary>
		/// Returns true on success and false when the details cannot be loaded for a valid
		/// PersonId. Bad credentials or no free login throw instead.
		/// </summary>
		public static bool AttemptLogin(int agent_id,string uName,string pWord,string ipAddress)
		{
			galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Trace,"Trace","Attemptlogin " + agent_id + " " + uName);

			// Kept so a refused login can put the previous session value back.
			LoggedInDetails oldDetails = CurrentLogin;

			if (oldDetails == null) 
			{	// we don't yet have a session class 
				// Ensures the session holds signed-out details before the database is touched, so
				// later CurrentLogin assignments take the "signed out" branch of the setter.
				CurrentLogin = new LoggedInDetails();
			}

			UserDatabase	db	= new UserDatabase();

			if (db == null) 
			{
				throw new Exception("No Connection [conn1 is null]");
			}
			if (!db.OpenDatabase()) 
			{
				throw new Exception("No database found, please review configuration settings");
			}
			try
			{

			// first just get the persons security pid
			int pid = db.IsLoginValid(agent_id,uName,pWord,ipAddress);

			// IsLoginValid returns the PersonId on success; 0 or less means the name, password or
			// address check failed.
			if (pid>0) 
			{
				// the login worked, now create a session structure
				
				LoggedInDetails details = db.GetLoginDetails(agent_id,pid);

				if (details == null) 
				{
					
					galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Trace,"Trace","Failed to login for " + agent_id + " pid=" + pid );
					return false;
				}

				// we need to check what type of session we have, Unlimited, Licensed, Concurrent and Restricted
				int available = LoginLease.LeasesAvailable(agent_id,uName,details.AccessLevel);
				// When no lease is free, a SYSADM still gets in but marked Restricted, and anyone
				// else is refused.
				if (available <= 0) 
				{
					if (details.AccessLevel == "SYSADM") 
					{
						details.Restricted = true;
					}
					else
					{
						// GetLoginDetails has put the user into the session: a refused user stays signed out
						System.Web.HttpContext.Current.Session["LoggedInDetails"] = oldDetails;
						throw new Exception("Sorry but there are not enough logins available at present, please try later.");
					}
				}
				// Goes through the setter, so if a different person is already signed in this
				// session the new details are not stored, yet the method still returns true.
				CurrentLogin = details;
			}
			else
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Trace,"Trace","Unable to find the username or password");
				throw new Exception("Unable to find the username or password");
			}

			}
			finally
			{
				// Closes the connection on the success, false and exception paths alike.
				db.CloseDatabase();
			}

			return true;
		}		
	}
}
