using System;
using System.Collections;
using System.Data;
using System.Configuration;
using CalsaVia.Interfaces;
using CalsaVia.Common;
using Npgsql;

using SolsaNiaNET = solsania.components;
using galraria.rma;

namespace calsavia.generic.dll
{
		
	/// <summary>
	/// To determine if a feature is enabled or not.  This class works off the license keys. This class is used by the 
    /// General DLL to determine what features are available
	/// </summary>
	public class License : ICalsaViaLicense
	{
		public License()
		{
		}

        private const string LOGNAME = "Razordesk General";
        
        private const int TRIAL_PERIOD = 30; // days to enable Trial mode

		/// <summary>
		/// Both pairs of flags are static, so each setting is read once per process; changing the
		/// configuration needs a restart to take effect.
		/// </summary>
		static private bool checkEmbeddedDB    = false;
		static private bool isEmbeddedDB       = false;

		static private bool checkAutoSelectDB  = false;
		static private bool isAutoSelectDB     = false;

        /// <summary>
        /// True only when AUTO_SELECT_DB is "TRUE" in any letter case; a missing or other value
        /// gives false.
        /// </summary>
        private bool AutoSelectDatabase
        {
            get 
            {
                // Sets the checked flag before reading, so the setting is looked at once even when
                // it is absent.
                if(!checkAutoSelectDB)
                {
                    checkAutoSelectDB = true;
                    if(ConfigurationManager.AppSettings["AUTO_SELECT_DB"] != null && ConfigurationManager.AppSettings["AUTO_SELECT_DB"].ToUpper() == "TRUE")
                    {
                        Utils.DebugTrace(Utils.Severity.Trace,LOGNAME, "Will auto select database (1st external SQL then embeded SQL Express)");
                        isAutoSelectDB = true;
                    }
                }
                return isAutoSelectDB;
            }
        }        

        /// <summary>
        /// True only when EMBEDDED_DB is "TRUE" in any letter case; it matters only when no
        /// explicit connection string is set and auto select is off.
        /// </summary>
        private bool UseEmbeddedDB
        {
            get 
            {
                if(!checkEmbeddedDB)
                {
                    checkEmbeddedDB = true;
                    if(ConfigurationManager.AppSettings["EMBEDDED_DB"] != null && ConfigurationManager.AppSettings["EMBEDDED_DB"].ToUpper() == "TRUE")
                    {
                        Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Configured for Embedded Database");
                        isEmbeddedDB = true;
                    }
                }
                return isEmbeddedDB;
            }
        }

		// Link to the licenceKeys 
		static Hashtable licenceKeys;

		/// <summary>
		/// Resets the licence records that have been loaded from the database.  
		/// Call this method first before LoadLicenceKeys in order to reload a new Licence Key 
		/// </summary>
		public void ResetLicences()
		{
			// The next LoadLicenceKeys call rebuilds the table from the database because it only
			// loads while the table is null.
			licenceKeys = null;
		}
        
        private string YesyNoHTml(bool yn)
        {
            if (!yn) return "<b>NO</b>";
            return "<b>YES</b>";
        }

		/// <summary>
		/// Builds an HTML fragment for display. It always reloads the keys first, so it reflects
		/// the database as it is now.
		/// </summary>
		public string DescribeLicences()
		{
			// A brief description of all the licences protecting Razordesk
            string desc = "";
            
			// First reset the licences to get the latest from the database
            
            ResetLicences();
			// Then load all the licences values
			LoadLicenceKeys();
            
            // After a load the table is null only if the database work threw, since
            // LoadLicenceKeys creates it before opening the database.
            if(licenceKeys == null)
            {
                desc = "No License keys were detected, possibly the database was not available or you have not entered any keys.";
                desc += "<br>The system will default to 3 user logins with no reserve. ";
                desc += "Please log into Razordesk as system administrator and add license keys from the Config tab";
                desc += "<br>If you require assistance please contact support";

            }else{
                // The trial state is read more than once here, and each read goes back to the
                // registry and the key table.
                desc = "Features managed by Razordesk license keys: "
                    + ( TrialLicense() ? "<br>Limited Trial license "+ (TrialValid() ? "<b><font color ='green'>VALID</font></b>" : "<b><font color ='red'>EXPIRED</font></b>")  : "Full access license")
                    + (TrialValid() ? "<br>Trial expires in " + TimeLeftOnTrial() + " days" : "")
                    + "<br>Remote access enabled <b>" +  ( RemoteAccess() ? "<b><font color ='green'>YES</font></b>" : "<b><font color ='red'>NO</font></b>" ) + "</b>"
                    + "<br>Concurrent logins <b>" + GetMaxLogins() + ((GetReserveLogins() > 0) ? " + " + GetReserveLogins() + " Extra" : "")
                    + "</b><br>TeeChart Charting Enabled "+YesyNoHTml(TeeChartsEnabled())
                    + "<br>Software Distribution tab "+YesyNoHTml(UploadSystemEnabled())
                    + "<br>Inbound Email subsystem "+YesyNoHTml(InboundEmailsEnabled())
                    + "<br>Multi-agent support "+YesyNoHTml(MultiAgentsEnabled())
                    + "<br>Trouble Ticket support "+YesyNoHTml(SupportsTT())
                    + "<br>RMA Ticket support "+YesyNoHTml(SupportsRMA())
                    + "<br>Feature Request Ticket support "+YesyNoHTml(SupportsFR())
                    + "<br>Sales Lead Ticket support "+YesyNoHTml(SupportsSL())
                    + "<br>";
            }
			return desc;
		}

		/// <summary>
		/// Load License keys from the database and store them in the licenseKeys keyed by Key. 
		/// If the licenceKeys are empty after this call, then no license exists, 
		/// and so choose a default license that can be used for testing (three users)
		/// <strong>Call ResetLicences() prior to ensure that the most up to date licences are read from the database</strong>
		/// </summary>
		public void LoadLicenceKeys()
		{
			// Counts distinct key values longer than 5 characters, whether or not they turn out to
			// be A or D keys.
			int keyCount = 0;
			try
			{
				// A loaded table is kept until ResetLicences, so repeated feature checks do not go
				// back to the database.
				if(licenceKeys == null)
				{
					licenceKeys = new Hashtable();

					// Keys are compared by value, so the same key stored under two parameter names
					// is counted and added once.
					ArrayList uniqueKeys = new ArrayList();		// Just a list of respective valid keys, to block rejecting the same key, twice, 
																// thrice etc

					SolsaNiaNET.UserDatabase db = new SolsaNiaNET.UserDatabase();
					db.OpenDatabase();
					// All key rows are read inside one transaction, which is committed before the
					// database is closed.
					IDbTransaction txn = db.BeginTransaction();
					IDataReader dr = db.GetSystemParameters("KEY");
					while(dr != null && dr.Read())
					{
						string keyName	 = dr["PARAMETER_NAME"]  as string;							// e.g. Key 1
						string keyValue	 = dr["PARAMETER_VALUE"] as string;
						SolsaNiaNET.LicenceKey lk = new SolsaNiaNET.LicenceKey(keyValue);

						// Values of 5 characters or fewer are skipped without being counted.
						if(keyValue.Length > 5)
						{
							if(!uniqueKeys.Contains(keyValue) )		// New unique key so add it
							{
								keyCount++;
								// Only A and D keys go into the table; other valid-length values
								// still raise keyCount.
								if(lk.IsTypeAKey)
								{
									Utils.WriteLogFile(LOGNAME, "Loaded [A] key " + keyName );

									// Hashtable.Add throws on a repeated name; the catch below
									// then leaves the table partly filled.
									licenceKeys.Add( keyName, lk);
									uniqueKeys.Add(keyValue);			// Mark this key as a unique key		
								}							
								else
								if(lk.IsTypeDKey)
								{
									Utils.WriteLogFile(LOGNAME, "Loaded [D] key " + keyName );

									licenceKeys.Add( keyName, lk);
									uniqueKeys.Add(keyValue);			// Mark this key as a unique key		
								}
							}
						}							
					}
					txn.Commit();
					db.CloseDatabase();

                    // The install date is written on the first load that finds a key, which starts
                    // the trial clock.
                    if( keyCount > 0)
                    {
                        GetFirstLicenseInstallationDate();
                    }
				}
				
			}
			catch(Exception)
			{}

		}

		/// <summary>
		/// Gets the first installation date as stored in the registry
		/// </summary>
		/// <returns>the time stored in the registry, storing the current time first if none was saved</returns>
		public DateTime GetFirstLicenseInstallationDate()
		{
			// Any registry failure falls through to a date 31 days back, which is past the 30-day
			// trial, so the trial reads as expired.
			try
			{
				// Load the installation time from the registry store
				RegistryStore rs = new RegistryStore("InstDt");
			
				// The value holds DateTime ticks as a decimal string.
				string installationDate = rs.RegistryValue;

				if(string.IsNullOrEmpty(installationDate))
				{
					// No saved date / time, so save it now
					rs.RegistryValue = DateTime.Now.Ticks.ToString();
				}
			
                // Reads the value back from the store, so a fresh date is returned exactly as it
                // was saved.
                return new DateTime(Convert.ToInt64(rs.RegistryValue));
                
			}catch{
                Utils.DebugTrace(Utils.Severity.Warning, "There was an error getting the installation date");
            }
          
			return DateTime.Today.AddDays(-31);
		}


        /// <summary>
        /// The first 3 characters of the feature code become the key code, so the code needs at
        /// least 3 characters. A feature is on when any loaded key validates it.
        /// </summary>
        private bool ExistsLicenceForFeature(String featureCode)
        {
            LoadLicenceKeys();

			if(licenceKeys == null ) return false;

				string keyCode = featureCode.Substring(0,3);
                bool exists = false;

				foreach( SolsaNiaNET.LicenceKey bkey in licenceKeys.Values)
				{
					if(bkey.ValidateKeyCode(keyCode, featureCode) )
                        exists = true;
				}
				
                return exists;
        }
		#region TIME BASED LICENCES 
		// TIME based licences 

		private double ElapsedDaysFromInstallation
		{
			get
			{
				// Each read goes to the registry through GetFirstLicenseInstallationDate.
				return (DateTime.Now - GetFirstLicenseInstallationDate()).TotalDays;
			}
		}

		/// <summary>
		/// Trial days left before expiry
		/// </summary>
		public int TimeLeftOnTrial()
		{
			// Whole days only. With 30 days allowed, day 0 leaves 30, day 29 leaves 1, and day 30
			// leaves 0, which ends the trial in TrialValid.
			int elapsedDays = (int)Math.Floor(ElapsedDaysFromInstallation);
			if( elapsedDays > TRIAL_PERIOD )
				return 0;
			else
            {
                int diff = TRIAL_PERIOD - elapsedDays;
                return diff;
            }
		}
		#endregion	

        #region OTHER FUNCTIONALLITY LICENCES
        
        /// <summary>
		/// Allows remote access from clients
		/// </summary>
		/// <returns>true if remote access is enabled, false if the trial has expired</returns>
		public bool RemoteAccess()
		{
            // Full licences always allow remote access; trial licences allow it only while days
            // remain.
            return TrialLicense() ? TrialValid() : true;
		}

        /// <summary>
		/// Trial License, a limited 30 day trial that is used as a 'default' installation
		/// </summary>
		public bool TrialLicense()
		{
            // At most one licensed login counts as a trial license
            return GetMaxLogins() <= 1;
		}

        /// <summary>
		/// Trial valid, indicates if the trial version is still enabled
		/// </summary>
		public bool TrialValid()
		{
			// If trial period has expired
			return TimeLeftOnTrial() > 0;
		}

        /// <summary>
		/// Max Logins of concurrent users
		/// </summary>
		public int GetMaxLogins()
		{
			// With no table loaded this returns 0, which counts as a trial in TrialLicense.
			if(licenceKeys == null) return 0;

            int tot = 0;
			foreach( SolsaNiaNET.LicenceKey bkey in licenceKeys.Values)
			{
                // D keys add their first unit value only when some key grants RZC32; A keys add
                // one login each when U03FREE or U01FREE is granted.
                if (bkey.IsTypeDKey && ExistsLicenceForFeature("RZC32"))
                {
                    tot += bkey.UnitValue1;;
                }
                else
                if(bkey.IsTypeAKey && ExistsLicenceForFeature("U03FREE") )
                {
                    tot += 1;
                } else if (bkey.IsTypeAKey && ExistsLicenceForFeature("U01FREE"))
                {
                    tot += 1;
                }
                
			}
			return tot;
		}

		/// <summary>
		/// Available logins from reserves
		/// </summary>
		/// <returns>additional available extra standby users</returns>
		public int GetReserveLogins()
		{
			int tot = 0;
            // A running trial gets 2 extra logins on top of any D key reserves.
            if (TrialLicense() && TrialValid()) tot += 2;
            // This loop expects the table to be loaded already.
            foreach (SolsaNiaNET.LicenceKey bkey in licenceKeys.Values)
            {
                if (bkey.IsTypeDKey && ExistsLicenceForFeature("RZC32"))
                    tot += bkey.UnitValue2;
            }
			return tot;
		}

		/// <summary>
		/// E.g. 3 for 3-2-3
		/// </summary>
		/// <returns>Max support users, e.g. 3 for 3 or 3-2-3 licences, 20 for 20-18-20 licences etc</returns>
		public int GetMaxSupport()
		{
            // Adds the first unit value of every D key without checking any feature, unlike
            // GetMaxLogins.
            int tot = 0;
			foreach( SolsaNiaNET.LicenceKey bkey in licenceKeys.Values)
			{
                if (bkey.IsTypeDKey)
				{
					tot += bkey.UnitValue1;
				}
			}
			return tot;
		}

		/// <summary>
		/// E.g 2 for 3-2-3
		/// </summary>
		/// <returns>Max End-Users, e.g 2 for 3-2-3 licences, 18 for 20-18-20 licences etc</returns>
		public int GetMaxEndUser()
		{
            // Adds the second unit value of every D key, e.g. 2 from a 3-2-3 key.
            int tot = 0;
			foreach( SolsaNiaNET.LicenceKey bkey in licenceKeys.Values)
			{
                if (bkey.IsTypeDKey) 
				{
					tot += bkey.UnitValue2;
				}
			}
			return tot;
		}

		public bool TeeChartsEnabled()
		{
			return ExistsLicenceForFeature("TEECHARTS");
		}

		public bool UploadSystemEnabled()
		{
			return ExistsLicenceForFeature("UPLOADS");
		}

		public bool InboundEmailsEnabled()
		{
			return ExistsLicenceForFeature("EMAILSYS");
		}

		public bool MultiAgentsEnabled()
		{
			return ExistsLicenceForFeature("MULTIAG");
		}

		public bool SupportsTT()
		{
			return true; // Everyone gets Trouble Tickets subsystem.
		}

		public bool SupportsRMA()
		{
			return ExistsLicenceForFeature("RMATT");
		}
        public bool SupportsSL()
        {
            return ExistsLicenceForFeature("SLEAD");
        }
		public bool SupportsFR()
        {
            return ExistsLicenceForFeature("FEATR");
		}
        #endregion
		#region ICalsaViaLicense facade methods

        /// <summary>
        /// Static, so the first successful choice is shared by every instance for the life of the
        /// process.
        /// </summary>
        static string cxnString = null;

		/// <summary>
		/// This function returns a valid connection string for the database named 'dbName'
		/// </summary>
		/// <param name="dbName"></param>
		/// <returns></returns>
		public string ConnectionStringForDatabase(string dbName)
		{
            // Once a string has been chosen, the settings and connection tests are skipped on
            // later calls.
            if (cxnString == null)
            {
                            try
                            {
                // Connection string set in web.config, otherwise it is built from the other settings
                if(ConfigurationManager.AppSettings["DATABASE_CXN_STRING"] != null)
                {
					cxnString = ConfigurationManager.AppSettings["DATABASE_CXN_STRING"];
                    Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Using specified connection string " + DisplayCxnString(cxnString));
                }
                else if(AutoSelectDatabase)
				{
						// Tried in order: the last string that worked, then the external server,
						// then the local Express instance. The first one that opens wins.
						string[] strings = new string[] {
                                                GetLastUsedConnectionString(),
								               	SetUpSQLNormalCxnString(),
												SetUpSQLExpressCxnString()											 
											    } ;

						cxnString = EstablishFirstWorkingCxnString(strings); 

						// EstablishFirstWorkingCxnString returns "" when none opens; the throw
						// here is caught below and logged.
						if(cxnString == "")
						{
							Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Unable to connect to any database, tried Express and normal SQL");
							throw(new Exception("Unable to connect to any SQL database"));
						}
						else
							Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Using automatically selected database");
					
				}
                else if (UseEmbeddedDB)
                {
                    string[] strings = new string[] { SetUpSQLExpressCxnString() };

                    cxnString = EstablishFirstWorkingCxnString(strings);


                    if (cxnString == "")
                    {
                        Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Unable to connect to embedded SQL 2005 Express database as specified in web.config");
                        throw (new Exception("Unable to connect to embedded SQL database"));
                    }
                    else
                        Utils.DebugTrace(Utils.Severity.Debug, LOGNAME, "Using as specified the embedded SQL Express database");

                }
				else
				{

                    string[] strings = new string[] { SetUpSQLNormalCxnString() };

                    cxnString = EstablishFirstWorkingCxnString(strings);


                    if (cxnString == "")
                    {
                        Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Unable to connect to external SQL database as specified in web.config");
                        throw (new Exception("Unable to connect to external SQL database"));
                    }
                    else
                        Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Using as specified the external SQL database");
				}
            }catch(Exception ex)
			{
                // After a failure cxnString may be "" and is returned and saved to the registry as
                // it is.
                string Msg= ex.Message;
                Msg += " using Connection String : [" + DisplayCxnString(cxnString) + "]";
                Utils.DebugTrace(Utils.Severity.Critical, Msg);
            }
            }
            
			Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Using Connection String : [" + DisplayCxnString(cxnString) + "]");
             // Writes to the registry on every call, not only when a new string is chosen.
             SetLastUsedConnectionString(cxnString);
            return cxnString;
		}

        private String GetLastUsedConnectionString()
        {
            // Returns "" when the registry cannot be read.
            string lastUsedCxnStr = "";

            try
            {
                // Load the last used CxnStr from the registry store
                RegistryStore rs = new RegistryStore("LastUsedCxnStr");
                lastUsedCxnStr = rs.RegistryValue;
            }
            catch
            {
                lastUsedCxnStr = "";
            }

            return lastUsedCxnStr;
        }
        private void SetLastUsedConnectionString(String cxnString)
        {
            
            try
            {
                // Use the registry store to store the connection string i.e. bypass some limitations related to '=' char in web.config file
                RegistryStore rs = new RegistryStore("LastUsedCxnStr");
                rs.RegistryValue = cxnString;
            }
            catch
            {
                Utils.DebugTrace(Utils.Severity.Critical, "Error writing to registry value lastUsedCxnStr with " + DisplayCxnString(cxnString));
            }
            
        }

        private String DisplayCxnString(String cxnString)
        {
            // Keeps credentials out of the log; only the first 35 characters are shown unless
            // Debug_ShowCxnString is TRUE.
            if (string.IsNullOrEmpty(cxnString)) return "[NO-CXN-STRING]";

            if (Utils.sParameter("Debug_ShowCxnString", "FALSE").ToUpper() == "TRUE") return cxnString;

            return cxnString.Substring(0, Math.Min(35, cxnString.Length)) + "...truncated";
        }

		private String SetUpSQLExpressCxnString()
		{
			string cxnString = "";
			
			// Each part falls back to a built-in default when its app setting is absent.
			string db = "solsania_db";
			if(ConfigurationManager.AppSettings["DATABASE_NAME"] != null)
				db = ConfigurationManager.AppSettings["DATABASE_NAME"];

			string login = "razorlogin";
			if(ConfigurationManager.AppSettings["DATABASE_LOGIN"] != null)
				login = ConfigurationManager.AppSettings["DATABASE_LOGIN"];

			string pass	 = "DB_PASSWORD_PLACEHOLDER";
			if(ConfigurationManager.AppSettings["DATABASE_PASS"] != null)
				pass = ConfigurationManager.AppSettings["DATABASE_PASS"];

					// Targets the RAZORDESKSQL named instance on the local machine with SQL Server
					// authentication.
					cxnString  = "Server=.\\RAZORDESKSQL;";
					cxnString +="Database=" + db + ";";
					cxnString +="Trusted_Connection=False;";
					cxnString +="User ID=" + login + ";";
					cxnString +="Password=" + pass + ";";
                
            return cxnString;
		}

		private String SetUpSQLNormalCxnString()
		{
			string cxnString = "";
			
			// The server defaults to this machine's name in upper case unless DATABASE_SOURCE is
			// set.
			string machine = System.Environment.MachineName.ToUpper();
			if(ConfigurationManager.AppSettings["DATABASE_SOURCE"] != null)
				machine = ConfigurationManager.AppSettings["DATABASE_SOURCE"];

			string db = "solsania_db";
			if(ConfigurationManager.AppSettings["DATABASE_NAME"] != null)
				db = ConfigurationManager.AppSettings["DATABASE_NAME"];

			string login = "razorlogin";
			if(ConfigurationManager.AppSettings["DATABASE_LOGIN"] != null)
				login = ConfigurationManager.AppSettings["DATABASE_LOGIN"];

			string pass	 = "DB_PASSWORD_PLACEHOLDER";
			if(ConfigurationManager.AppSettings["DATABASE_PASS"] != null)
				pass = ConfigurationManager.AppSettings["DATABASE_PASS"];

			cxnString = "Data Source=" + machine + ";";
			cxnString+= "Initial Catalog=" + db + ";";
			cxnString+= "Password=" + pass + ";";
			cxnString+= "User ID=" + login + ";";

			// When the plain string will not open, the TCP/IP network library is put in front,
			// unless it is already named.
			if(!TestForDatabaseConnection(cxnString))
                if(cxnString.ToUpper().IndexOf("DBMSSOCN") == -1)
			        cxnString = "Network Library=DBMSSOCN;" + cxnString;
            
            return cxnString;
		}

		private String EstablishFirstWorkingCxnString(String[] cxnStrings)
		{
            string cxnString = "";
			foreach(string cxnStr in cxnStrings)
			{
				// Stops at the first string that opens, so the order of the array sets the
				// priority.
				if(cxnString == "" && TestForDatabaseConnection(cxnStr) )
				{
					Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Testing OK for connection string [" + DisplayCxnString(cxnStr) + "]");
					cxnString = cxnStr;
					break;
				}
				else
				{
					Utils.DebugTrace(Utils.Severity.Trace, LOGNAME, "Testing FAILED for connection string [" + DisplayCxnString(cxnStr) + "]");
				}
			}

			return cxnString;
		}

		private bool TestForDatabaseConnection(String cxnString)
		{
			// Strings under 10 characters are rejected without trying a connection.
			if(cxnString == null || cxnString.Length < 10)		// Blank, too small etc
				return false;
			try
			{
				// Any failure to open, including a malformed string, returns false.
				System.Data.SqlClient.SqlConnection cxn = new System.Data.SqlClient.SqlConnection(cxnString);
				cxn.Open();
				cxn.Close();
				return true;
			}catch{
				return false;}
		}

		/// <summary>
		/// Creates a new connections for the database "dbName"
		/// </summary>
		/// <param name="dbName"></param>
		/// <returns></returns>
		public IDbConnection CreateConnectionForDatabase(string dbName)
		{
			try
			{
				System.Data.IDbConnection cxn = null;
				// Every dbName gets the same shared connection string; dbName only appears in the
				// message below.
				String connectionString = ConnectionStringForDatabase(dbName);

				if (CalsaViaDatabase.UsePostgreSQL)
					cxn = new MSSQLConnectionWrapper(new NpgsqlConnection(connectionString));
				else
					cxn = new  MSSQLConnectionWrapper(connectionString);

                if(cxn == null)
                {
                    throw new Exception("Unable to establish a database connection to dbName:" + dbName + " cxn=" + DisplayCxnString(connectionString));
                }

				return cxn;

			}catch(Exception e){ Utils.DebugTrace(Utils.Severity.Critical, LOGNAME, "CreateConnectionForDatabase ERROR :" + e.Message); return null;}

		}

		public IDbDataAdapter CreateDataAdapter()
		{
			if (CalsaViaDatabase.UsePostgreSQL)
			{
				// its command builder derives the INSERT of added rows from the SelectCommand
				NpgsqlDataAdapter adapter = new NpgsqlDataAdapter();
				new NpgsqlCommandBuilder(adapter);
				return adapter;
			}
			return new System.Data.SqlClient.SqlDataAdapter();
		}

		public IDbDataAdapter CreateDataAdapter(IDbCommand cmd)
		{
			if (CalsaViaDatabase.UsePostgreSQL)
				return new NpgsqlDataAdapter(cmd as NpgsqlCommand);
			return new System.Data.SqlClient.SqlDataAdapter((cmd as System.Data.SqlClient.SqlCommand));
		}

		public IDbDataAdapter CreateDataAdapter (string statement, IDbConnection cxn)
		{
			if (CalsaViaDatabase.UsePostgreSQL)
				return CreateDataAdapter(CreateCommand(statement, cxn));
			return new System.Data.SqlClient.SqlDataAdapter(statement, (cxn as System.Data.SqlClient.SqlConnection));
		}

		public IDbCommand CreateCommand (string cmdText, IDbConnection cxn)
		{
			if (CalsaViaDatabase.UsePostgreSQL)
			{
				IDbCommand cmd = cxn.CreateCommand();
				cmd.CommandText = cmdText;
				return cmd;
			}
            MSSQLConnectionWrapper cxnem = cxn as MSSQLConnectionWrapper;
            // The connection must be an MSSQLConnectionWrapper; the command is bound to the
            // SqlConnection inside it.
            return new System.Data.SqlClient.SqlCommand(cmdText, cxnem.TrueConnection);

		}

		public IStoredProcedureBuilder CreateStoredProcedureBuilder(string withName)
		{
			if (CalsaViaDatabase.UsePostgreSQL)
				return new PostgreSQLStoredProcedureBuilder(withName);
			return new MSSqlStoredProcedureBuilder(withName);
		}

        public IStoredProcedureBuilder CreateStoredProcedureBuilder(ILoggedInDetails loggedInSpec, string withName)
        {
            if (CalsaViaDatabase.UsePostgreSQL)
                return new PostgreSQLStoredProcedureBuilder(loggedInSpec, withName);
            return new MSSqlStoredProcedureBuilder(loggedInSpec, withName);
        }

		public bool HasFeature( Type t)
		{
			return false;
		}

		public object GetFeature(Type t)
		{
			return null;
		}

		#endregion

	}	// class License

}	// namespace
