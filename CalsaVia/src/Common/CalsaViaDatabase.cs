/*
 * Loads a licence plugin once per process from an assembly named in the application settings.
 * Every licence query and every database-object request is then routed through that plugin, with
 * fixed fallback answers when none was found. The static constructor calls RetrieveConnectionInfo,
 * which scans the assembly for a type implementing an interface named ICalsaViaLicense and keeps
 * one instance in the shared static myLic; every other member checks that field for null before
 * using it. The class also reads raw settings through sParameter and writes dated log files
 * through WriteLogFile and DebugTrace, which the loader itself uses to report what it found.
 */
using System;
using System.Configuration; 
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Reflection;

using CalsaVia.Interfaces;

namespace CalsaVia.Common
{
	/// <summary>
	/// Database-access is abstracted through an ICalsaViaLicense implementation,
	/// which is loaded from the assembly named in web.config.
	/// This way, separate implementations can be plugged in simply by
	/// changing web.config.
	/// </summary>
	public class CalsaViaDatabase
	{
		// This class replaces direct access to SqlConnection
		// with a list of methods for accessing those
		// objects. The layer can be used with other
		// possible connection types
		// yet to be devised.

        protected static ICalsaViaLicense myLic;
        public static void DoResetLicences()
        {
            if (myLic != null)
            {
                myLic.ResetLicences();
            }
        }
        public static string DoDescribeLicences()
        {
            if (myLic != null)
            {
                return myLic.DescribeLicences();
            }
            return "No license summary";

        }
        public static bool RemoteAccess
        {
            get 
            {
                if (myLic == null)
                    return false;
                return myLic.RemoteAccess();
            }
        }
		public static bool TrialLicense
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.TrialLicense();
			}
		}

		public static bool TrialValid
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.TrialValid();
			}
		}

		public static int TimeLeftOnTrial
		{
			get
			{
                if (myLic != null)
                {
                    return myLic.TimeLeftOnTrial();
                }
                return 0;
			}
		}
		
		public static int MaxLogins
		{
			get
			{
                if (myLic != null)
                {
                    return myLic.GetMaxLogins();
                }
                // Without a plugin one login is still reported as allowed, while the other limits
                // below fall back to 0.
                return 1;
			}
		}

		public static int ReserveLogins
		{
			get
			{
                if (myLic != null)
                {
                    return myLic.GetReserveLogins();
                }
                return 0;
			}
		}

		public static int MaxSupport
		{
			get
			{
                if (myLic != null)
                {
                    return myLic.GetMaxSupport();
                }
                return 0;
			}
		}

		public static int MaxEndUser
		{
			get
			{
                if (myLic != null)
                {
                    return myLic.GetMaxEndUser();
                }
                return 0;
			}
		}

		public static bool TeeChartsEnabled
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.TeeChartsEnabled();
			}
		}

		public static bool UploadSystemEnabled
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.UploadSystemEnabled();
			}
		}

		public static bool InboundEmailEnabled
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.InboundEmailsEnabled();
			}
		}

		public static bool MultiAgentsEnabled
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.MultiAgentsEnabled();
			}
		}

		public static bool SupportsTT
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.SupportsTT();
			}
		}
		public static bool SupportsRMA
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.SupportsRMA();
			}
		}
		
		public static bool SupportsFR
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.SupportsFR();
			}
		}
		public static bool SupportsSL
		{
			get
			{
                if (myLic == null)
                    return false;
				return myLic.SupportsSL();
			}
		}
        /// <summary>
        /// Read from the EnableLogs setting on the first WriteLogFile call; EnableLogsSet records
        /// that the read happened, so later changes to the configuration are not picked up.
        /// </summary>
        static bool EnableLogs = true;
        static bool EnableLogsSet = false;

        /// <summary>
        /// Root log folder, resolved and created on the first logged line and then reused; null
        /// means it has not been resolved yet.
        /// </summary>
        private static string topPath = null;
        // don't use the constructor to set static vars, do it inside a static method

        static CalsaViaDatabase()
        {
            // Runs once, before the first static member access or instance creation. Static field
            // initializers run before this body, so the logging flags and topPath already hold
            // their defaults when the loader calls DebugTrace.
            RetrieveConnectionInfo();
        }

        public CalsaViaDatabase()
		{
		}

        /// <summary>
        /// Returns null on every path; its only effect is to set myLic. Exceptions are caught and
        /// written to the trace log, so a missing or broken plugin leaves the class running on the
        /// fallback values.
        /// </summary>
        private static string RetrieveConnectionInfo()
        {
            // get the data from the config file
            try
            {

                // The default assembly name is used when CALSAVIA_LICENSE is absent. An empty
                // setting disables the plugin.
                string licensename = "calsavia.generic";
                if (ConfigurationManager.AppSettings["CALSAVIA_LICENSE"] != null)
                {
                    licensename = ConfigurationManager.AppSettings["CALSAVIA_LICENSE"];
                }
                if ((licensename == null) || (licensename == ""))
                {
                    return null;
                }
                Assembly a;
                // Assembly.Load resolves a display name through the runtime's normal probing; if
                // it cannot find the assembly it throws, and the general catch below logs that.
                a = Assembly.Load(licensename);

                // could not find it in the current folder, 
                // try going up a level and then down into bin
                if (a == null)
                {
                    // The fallback is a file path made of the application base folder, bin and the
                    // configured name, which LoadFrom opens directly.
                    licensename = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "/bin/" + licensename;
                    a = Assembly.LoadFrom(licensename);
                } else {
					DebugTrace(4, "Trace", "RetrieveConnectionInfo() located "+licensename);
				}
				 // search through all classes in the target assembly
				 // looking for one that supports the ICalsaViaLicense interface
                foreach (Type sType in a.GetTypes())
				{
					// GetTypes above throws ReflectionTypeLoadException when some types in the
					// plugin cannot be loaded; the first catch reports each loader error.
					Type []theInts;
					theInts = sType.GetInterfaces();
					if (theInts.Length > 0)
					{
						for (int i=0; i<theInts.Length; i++)
						{
							DebugTrace(4, "Trace", "RetrieveConnectionInfo() checking interface "+theInts[i].Name);
							// Interfaces are matched by simple name, so a same-named interface
							// from another namespace also matches and the as cast then gives null.
							// Every match overwrites myLic, so the last implementing type in
							// GetTypes order wins.
							if (theInts[i].Name == "ICalsaViaLicense")
							{
								// CreateInstance uses the type's public parameterless constructor;
								// a type without one throws, which the general catch logs.
								myLic = a.CreateInstance(sType.FullName) as ICalsaViaLicense;
							}
						}
					}
                }

				// couldn't find anything
				if (myLic == null) {
					// After the bin fallback, licensename holds the full path that was tried, so
					// that is what gets reported.
					DebugTrace(1, "Trace", "RetrieveConnectionInfo() unable to locate "+licensename);
				} else {
					DebugTrace(4, "Trace", "RetrieveConnectionInfo() using DLL "+a.FullName);
				}
            }
            catch (ReflectionTypeLoadException creationFailed)
            {
                // All loader messages are gathered into one entry, because the outer message alone
                // does not say which type or dependency failed.
                string msg = "Error in RetrieveConnectionInfo";
				msg += "\nCalsaViaDatabase::RetrieveConnectionInfo() exception:"+creationFailed.Message+"";
				msg += "\n"+creationFailed.Source;
				msg += "\n"+creationFailed.StackTrace;
				foreach (Exception ex in creationFailed.LoaderExceptions)
				{
					msg += "\n"+ex.Message;
				}
				CalsaViaDatabase.DebugTrace(1, "Trace", msg);
            }
            catch (Exception creationFailed)
            {
				CalsaViaDatabase.DebugTrace(1, "Trace", "RetrieveConnectionInfo() ERROR "+creationFailed.Message);
            }
			return null;
        }
        /// <summary>
        /// Returns null rather than an empty string when no plugin is loaded; otherwise it returns
        /// whatever the plugin builds for dbName.
        /// </summary>
        protected string ConnectionStringForDatabase(string dbName)
        {
            if (myLic == null)
            {
                return null;
            }
            return myLic.ConnectionStringForDatabase(dbName);
        }

        /// <summary>
        /// Both a missing plugin and any exception thrown by the plugin give null, so callers must
        /// check the result before opening it; only the missing plugin is logged. Subclasses may
        /// override this to supply connections another way.
        /// </summary>
        protected virtual IDbConnection ConnectionForDatabase(string dbName)
        {
			if (myLic == null)
			{
				DebugTrace(1, "Trace", "ConnectionForDatabase myLic is NULL");
				return null;
			}
            try
            {
                return myLic.CreateConnectionForDatabase(dbName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This method and the factory methods below share one pattern: they return null when no
        /// plugin is loaded, otherwise the plugin's object, and any plugin exception passes through
        /// to the caller.
        /// </summary>
        protected IDbCommand CreateCommand(string cmdText, IDbConnection cxn)
        {
			if (myLic == null)
			{
				return null;
			}
            return myLic.CreateCommand(cmdText, cxn);
        }

        public IDbDataAdapter CreateDataAdapter()
        {
			if (myLic == null)
			{
				return null;
			}
            return myLic.CreateDataAdapter();
        }
        protected IDbDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
			if (myLic == null)
			{
				return null;
			}
            return myLic.CreateDataAdapter(cmd);
        }
        protected IDbDataAdapter CreateDataAdapter(string statement, IDbConnection cxn)
        {
			if (myLic == null)
			{
				return null;
			}
            return myLic.CreateDataAdapter(statement, cxn);
        }

        protected IStoredProcedureBuilder CreateStoredProcedureBuilder(string withName)
        {
			if (myLic == null)
			{
				return null;
			}
            return myLic.CreateStoredProcedureBuilder(withName);
        }

        protected IStoredProcedureBuilder CreateStoredProcedureBuilder(ILoggedInDetails loggedInDetails, string withName)
        {
			if (myLic == null)
			{
				return null;
			}
            return myLic.CreateStoredProcedureBuilder(loggedInDetails, withName);
        }
		/// <summary>
		/// A DataSet is only available from plugins that also implement ICalsaViaLicenseDeskTop.
		/// For any other plugin this returns null.
		/// </summary>
		public DataSet CreateDataSet(IDataReader reader)
		{
			if (myLic == null)
			{
				return null;
			}
            ICalsaViaLicenseDeskTop l = myLic as ICalsaViaLicenseDeskTop;
			if (l == null)
			{
				return null;
			}
            return l.CreateDataSet(reader);
		}
       
        /// <summary>
        /// True when the DATABASE_TYPE setting says PostgreSQL (in any letter case). The licence
        /// plugins then make Npgsql connections, commands, adapters and PostgreSQL builders;
        /// otherwise they use SQL Server.
        /// </summary>
        public static bool UsePostgreSQL
        {
            // A missing setting reads as an empty string, which gives false.
            get { return sParameter("DATABASE_TYPE").ToUpper() == "POSTGRESQL"; }
        }

        // this can throw a ConfigurationException
        public static string sParameter(string arg)
        {
            // Never returns null: a missing key becomes an empty string, so callers can call
            // ToUpper on the result directly.
            if( ConfigurationManager.AppSettings[arg] == null )
            {
                return "";
            }

            string s = ConfigurationManager.AppSettings[arg].ToString();
            return s;
        }      


        /// <summary>
        /// Appends one timestamped line to a daily file in a folder named after logName under the
        /// log root. Folder-creation failures throw, but failures opening or writing the file are
        /// dropped. Any exception that leaves this method is rethrown with a WriteLogFile prefix.
        /// </summary>
        public static void WriteLogFile(string logName, string textToAdd)
        {
            try
            {
                // exceptions within this code are very bad: don't trace, which could call here, leading to track recursin
                // (try to keep this code self contained)
                if (!EnableLogsSet)
                {
                    // Only FALSE or NO, in any letter case, turns logging off; a missing or any
                    // other value leaves it on.
                    if (CalsaViaDatabase.sParameter("EnableLogs").ToUpper() == "FALSE" ||
                        CalsaViaDatabase.sParameter("EnableLogs").ToUpper() == "NO")
                    {
                        EnableLogs = false;
                    }
                    EnableLogsSet = true;
                }

                // option to use web.config to disable logs
                if (!EnableLogs)
                {
                    return;
                }

                try
                {
                    if (topPath == null)
                    {
                        // An empty EventLogPath setting falls back to the fixed folder below.
                        topPath = CalsaViaDatabase.sParameter("EventLogPath");
                        if (topPath == "")
                        {
                            topPath = @"C:\Britedor\Calsavia Logs";
                        }
                        if (!Directory.Exists(topPath))
                        {
                            Directory.CreateDirectory(topPath);
                        }
                    }
                }
                catch
                {
                    // The inner error is replaced by a message naming the folder, and the outer
                    // catch then prefixes that message again.
                    throw new Exception("Unable to create log folder at " + topPath + ". Check settings in web.config");
                }

                // Each logName gets its own subfolder; for example, logName Errors gives the root,
                // a separator, then Errors.
                string fullPath = topPath + Path.DirectorySeparatorChar + logName;

                try
                {
                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(fullPath);
                    }
                }
                catch
                {
                    throw new Exception("Unable to create log folder at " + fullPath + ". Check settings in web.config");
                }   

                
                DateTime currentSystemDate = DateTime.Now;

                // One file per day, named from the current culture's short date. Slashes and
                // backslashes are turned into dashes so the date cannot add extra folder levels.
                string logFullPath = (fullPath + Path.DirectorySeparatorChar + currentSystemDate.ToShortDateString().Replace(@"/", "-")
                    .Replace(@"\", "-") + ".log");

                // The "u" format writes the local time in sortable form with a trailing Z; it does
                // not convert the time to UTC.
                string processDate = currentSystemDate.ToString("u");

                try
                {
                    // FileShare.None denies other openers while this line is written, so a
                    // concurrent write to the same file fails to open and that line is lost in the
                    // catch below.
                    FileStream fs = new FileStream(logFullPath, FileMode.Append, FileAccess.Write, FileShare.None);

                    StreamWriter m_streamWriter = new StreamWriter(fs);     
                    // Each entry starts with a line break so entries never run together; empty
                    // text writes only the break, with no timestamp.
                    if (textToAdd != "")
                    {
                        m_streamWriter.Write("\r\n" + processDate + " " + textToAdd);
                    } 
                    else
                    {
                        m_streamWriter.Write("\r\n");
                    }
                    m_streamWriter.Flush();
                    // Closing the writer also closes the underlying FileStream.
                    m_streamWriter.Close();
                }
                catch
                {
                    // a logging failure occured, ignore: don't call debugtrace
                }
            }
            catch (Exception ex)
            {
                // Callers see only the message text of whatever escaped, such as the folder errors
                // above, prefixed with WriteLogFile.
                throw new Exception("WriteLogFile. " + ex.Message);
            }
        }


		// severity 1 and 2 are also written to the Errors log
		public static void DebugTrace(int severity, string logName, string textToAdd)
		{
			try
			{
				// Example: severity 1 with logName Trace writes "Critical Error: text" to both
				// Trace and Errors. With an empty logName, severities 1 and 2 still reach Errors
				// but all others write nothing. Passing Errors as logName writes the entry there
				// twice.
				switch (severity)
				{
				case 1:
					if (logName != "") {
						WriteLogFile(logName, "Critical Error: "+textToAdd);
					}
                    WriteLogFile("Errors", "Critical Error: " + textToAdd);
					break;

				case 2:
					if (logName != "") {
						WriteLogFile(logName, "Error: "+textToAdd);
					}
                    WriteLogFile("Errors", "Error: " + textToAdd);
					break;
				// Warnings go only to the named log, never to Errors.
				case 3:
					if (logName != "") {
						WriteLogFile(logName, "Warning: "+textToAdd);
					}
					break;
				case 4:
				case 5:
				// Severities 4 and 5, and any other value including 0 or negatives, write the text
				// without a prefix.
				default:
					if (logName != "") {
						WriteLogFile(logName, textToAdd);
					}
					break;
				}
			}
			catch (Exception ex)
			{
				// An exception from WriteLogFile arrives here already prefixed, so its message
				// reads DebugTrace. WriteLogFile. followed by the cause.
				throw new Exception("DebugTrace. " + ex.Message);
			}
		}
	}
}
