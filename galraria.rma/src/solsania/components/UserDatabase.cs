/*
 * Wraps the application's stored procedures for agents, logins, organisations, customers,
 * factories, people, notices, contracts, service elements, system parameters and reports. Most
 * methods create a fresh Command from the inherited Connection, describe the call through a
 * stored-procedure builder, run Generate on Command and then execute it. Results come back in four
 * forms. Some methods return an open IDataReader that the caller must read and close. Some fill a
 * DataSet through a data adapter inside a transaction. Some read output parameters into scalars or
 * session values. The insert and update methods return a builder for the caller to add parameters
 * to and run. Most methods replace the shared Command, so calls on one instance must finish with
 * one result before starting the next. The login methods also read the current HttpContext request
 * and session, and a static per-agent cache lets the licence check reuse people counts taken less
 * than 60 seconds earlier.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Data.Common;
using CalsaVia.Interfaces;
using CalsaVia.Common;
using galraria.rma;

namespace solsania.components
{
    /// <summary>
    /// A data-access object over the connection held by the Database base class. Most methods check
    /// Connection for null first and then return null, 0 or -1, or throw. OpenDatabase must
    /// therefore have run before they are called, as GetAddressForSite and
    /// CheckDTypeLicenseQualification do for themselves.
    /// </summary>
    public class UserDatabase : Database, IDisposable
    {
        /// <summary>
        /// Passes the label "User Database" to the base constructor. GetAddressForSite calls
        /// OpenDatabase straight after constructing, and code that builds its own instance needs
        /// the same step before querying.
        /// </summary>
        public UserDatabase()
            : base("User Database")
        {
        }

        /// <summary>
        /// The body is empty, so a using block around this object closes neither the connection nor
        /// any reader handed out. CloseDatabase is the call that ends a period of use, as in
        /// GetAddressForSite and CheckDTypeLicenseQualification.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Unlike most methods here, this one also returns null when login.IsLoggedIn is false. The
        /// builder comes back with no parameters added and without Generate having run, so the
        /// option values and the execution are left to the caller. A null return covers no
        /// connection, no login, or an exception that was logged as Critical.
        /// </summary>
        public IStoredProcedureBuilder UpdateGlobalOptions(LoggedInDetails login)
        {
            if ((Connection == null) || (!login.IsLoggedIn))
                return null;

            try
            {
                // Assigning Command here discards whatever command the previous call on this
                // instance left behind, so a builder handed out earlier must be finished first.
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_GLOBALS");
                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateGlobalOptions: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs the globals procedure and returns the open reader, positioned before its first row;
        /// the caller owns it and must close it. Unlike UpdateGlobalOptions it does not check
        /// login.IsLoggedIn. A null return means either no connection or an exception that has
        /// already been logged.
        /// </summary>
        public IDataReader GetGlobalOptions(LoggedInDetails login)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_GLOBALS");
                // Generate is handed Command and the reader mode, and the command is executed only
                // after this call. The same generate-then-execute order is used by every method in
                // this class that executes.
                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetGlobalOptions: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates an agent together with its first admin login in one procedure call and returns
        /// the NEW_AGENT_ID output. Company goes to AGENT_NAME and Name to FORENAMES, while the
        /// description, initials and last name are sent as empty strings. Returns -1 when there is
        /// no connection. Any exception is logged and rethrown rather than turned into a return
        /// value, so callers must catch it.
        /// </summary>
        public int CreateNewAgent(string Name, string Company, string Address, string PostCode, string Email, string Phone, string UserName,
            string Password, string ReferrerPath)
        {
            if (Connection == null) 
                return -1;
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder("SDS_CREATE_NEW_AGENT");
                cmd.AddINParameter("AGENT_NAME", DbType.String).Value = Company;
                cmd.AddINParameter("AGENT_DESCRIPTION", DbType.String).Value = "";
                cmd.AddINParameter("ADMIN_USERNAME", DbType.String).Value = UserName;
                cmd.AddINParameter("ADMIN_PASSWORD", DbType.String).Value = Password;
                // Address and postcode are merged into a single ADDRESS value separated by
                // Environment.NewLine. For example, address X with postcode Y is stored as X, a
                // line break, then Y.
                cmd.AddINParameter("ADDRESS", DbType.String).Value = Address + Environment.NewLine + PostCode;
                cmd.AddINParameter("INITIALS", DbType.String).Value = "";
                cmd.AddINParameter("FORENAMES", DbType.String).Value = Name;
                cmd.AddINParameter("LAST_NAME", DbType.String).Value = "";
                cmd.AddINParameter("EMAIL_ADDRESS", DbType.String).Value = Email;
                cmd.AddINParameter("CONTACT_PHONE", DbType.String).Value = Phone;
                cmd.AddINParameter("REFERRER_PATH", DbType.String).Value = ReferrerPath;

                // Four outputs are registered, but only NEW_AGENT_ID is read back below and
                // returned.
                IDataParameter ParamNewAgentID = cmd.AddOUTParameter("NEW_AGENT_ID", DbType.Int32);
                IDataParameter ParamNewClientID = cmd.AddOUTParameter("NEW_CLIENT_ID", DbType.Int32);
                IDataParameter ParamNewSiteID = cmd.AddOUTParameter("NEW_SITE_ID", DbType.Int32);
                IDataParameter ParamNewPersonID = cmd.AddOUTParameter("NEW_PERSON_ID", DbType.Int32);

                cmd.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
                // The direct (int) cast unboxes the output value. A DBNull or any non-Int32 value
                // throws InvalidCastException, which the catch logs and rethrows.
                int new_agent_id = (int)ParamNewAgentID.Value;

                return new_agent_id;
            }
            catch (Exception error)
            {
                // Log this error
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase:CreateNewAgent " + error.Message);
                throw;
            }
        }

        /// <summary>
        /// Looks up one agent's branding and support details through output parameters. It copies
        /// them into the session under the keys AgentName, AgentDescription, AgentLogo,
        /// AgentLivery, Mode, SupportEmail, SupportPhone and SupportMessage. It needs a live
        /// HttpContext with session state; without one, the session write throws and the method
        /// logs and returns null.
        /// </summary>
        public Agent AgentDetails(int agentId)
        {
            if (Connection == null) 
                return null;
            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder("SDS_AGENT_DETAILS");
                IDataParameter SpecificAgentId = cmd.AddINParameter("selected_agent_id", DbType.Int32);
                SpecificAgentId.Value = agentId;
                
                // Each string output carries an explicit size: 50, 100, 100, 20, 10, 50, 50 and
                // 100 characters in order. Widening a column in the procedure also means widening
                // the matching size here.
                IDataParameter AgentName = cmd.AddOUTParameter("AGENT_NAME", DbType.String, 50);
                IDataParameter AgentDescription = cmd.AddOUTParameter("AGENT_DESCRIPTION", DbType.String, 100);
                IDataParameter AgentLogo = cmd.AddOUTParameter("AGENT_LOGO", DbType.String, 100);
                IDataParameter AgentLivery = cmd.AddOUTParameter("AGENT_LIVERY", DbType.String, 20);
                IDataParameter Mode = cmd.AddOUTParameter("AGENT_MODE", DbType.String, 10);
                IDataParameter SupportEmail = cmd.AddOUTParameter("SUPPORT_EMAIL", DbType.String, 50);
                IDataParameter SupportPhone = cmd.AddOUTParameter("SUPPORT_PHONE", DbType.String, 50);
                IDataParameter SupportMessage = cmd.AddOUTParameter("SUPPORT_MESSAGE", DbType.String, 100);

                cmd.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();

                // The Agent is created with defaults. The values fetched above reach callers only
                // through the session writes that follow, not through this object.
                Agent result = new Agent();
                HttpContext.Current.Session["AgentName"] = AgentName.Value;
                HttpContext.Current.Session["AgentDescription"] = AgentDescription.Value;
                HttpContext.Current.Session["AgentLogo"] = AgentLogo.Value;
                HttpContext.Current.Session["AgentLivery"] = AgentLivery.Value;
                HttpContext.Current.Session["Mode"] = Mode.Value;
                HttpContext.Current.Session["SupportEmail"] = SupportEmail.Value;
                HttpContext.Current.Session["SupportPhone"] = SupportPhone.Value;
                HttpContext.Current.Session["SupportMessage"] = SupportMessage.Value;

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase::AgentDetails() Error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an open reader over the agent detail list, or null when there is no connection
        /// or an error occurs. It passes a newly constructed LoggedInDetails rather than a caller's
        /// login, so the builder receives whatever defaults that constructor sets.
        /// </summary>
        public IDataReader AgentDetailList()
        {
            if (Connection == null) 
                return null;
            try
            {
                LoggedInDetails login = new LoggedInDetails();
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_AGENT_DETAIL_LIST");
                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception error)
            {
                // Log this error
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase::AgentDetailList " + error.Message);
                return null;
            }
        }

        /// <summary>
        /// Asks the verification procedure whether the username and password are valid for the
        /// agent from the given IP address, and returns its RESULT output. It returns 0 both when
        /// there is no connection and when anything throws. Callers therefore cannot tell those
        /// cases apart from a RESULT of 0 produced by the procedure.
        /// </summary>
        public int IsLoginValid(int agentId, string username, string password, String ipaddress)
        {
            if (Connection == null) 
                return 0;
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder  cmd = CreateStoredProcedureBuilder("SDS_VERIFY_LOGIN");

                cmd.AddINParameter("AGENT_ID", DbType.Int32).Value = agentId;
                // Username and password are sized at 50 characters and the IP address at 30. This
                // method does no length checking of its own before sending them.
                cmd.AddINParameter("USERNAME", DbType.String, 50).Value = username;
                cmd.AddINParameter("PASSWORD", DbType.String, 50).Value = password;
                cmd.AddINParameter("IP_ADDRESS", DbType.String, 30).Value = ipaddress;

                IDataParameter ParamResult = cmd.AddOUTParameter("RESULT", DbType.Int32);

                cmd.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
                // Convert.ToInt32 accepts any numeric type the provider returns. A DBNull RESULT
                // throws InvalidCastException, lands in the catch and yields 0.
                int result = Convert.ToInt32(ParamResult.Value);

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDetails::IsLoginValid() Error: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Resolves a username to a person ID and logs either outcome to the "Access Log" trace. It
        /// returns 0 when there is no connection, on any exception, or when the procedure itself
        /// reports 0. The log message for that last case points to a deleted or disabled person or
        /// organisation site.
        /// </summary>
        public int GetPersonId(string username)
        {
            if (Connection == null)
                return 0;
            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder("SDS_GET_PERSONID");

                IDataParameter ParamAgent = cmd.AddINParameter("AGENT_ID", DbType.Int32);
                // AGENT_ID is always sent as the fixed value 100, whatever agent the caller is
                // working with. The method takes no agent argument.
                ParamAgent.Value = 100;

                IDataParameter ParamUsername = cmd.AddINParameter("USERNAME", DbType.String);
                ParamUsername.Value = username;

                IDataParameter ParamResult = cmd.AddOUTParameter("RESULT", DbType.Int32);

                cmd.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();

                // A direct unboxing cast. A DBNull output throws InvalidCastException, which the
                // catch turns into 0 after logging the message and stack trace.
                int result = (int)ParamResult.Value;

                if (result == 0)
                {
                    Utils.DebugTrace(Utils.Severity.Trace, "Access Log", "Unable to establish PersonId for " + username + ". Is org.site or person deleted or disabled");
                }
                else
                {
                    Utils.DebugTrace(Utils.Severity.Trace, "Access Log", "Person ID " + result + " for " + username);
                }

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetPersonId: " + e.Message + "\n" + e.StackTrace);
                return 0;
            }
        }

        /// <summary>
        /// The top-level login step. It loads the person through GetUserAndSetLoginSession and
        /// stores the result in the session under LoggedInDetails. The entry is cleared first, so a
        /// failed lookup leaves no details from a previous user behind. An empty result is turned
        /// into an exception so that it takes the same logging path as database errors, and both
        /// cases return null.
        /// </summary>
        public LoggedInDetails GetLoginDetails(int agent_id, int person_id)
        {
            HttpContext.Current.Session["LoggedInDetails"] = null; // Clear this

            LoggedInDetails loggedinDetails = null;
            try
            {
                loggedinDetails = GetUserAndSetLoginSession(agent_id, person_id);

                if (loggedinDetails != null)
                {
                    // The session entry is set before the "Logged In OK" trace is written, so that
                    // trace line implies the session already holds the details.
                    HttpContext.Current.Session["LoggedInDetails"] = loggedinDetails;
                    Utils.DebugTrace(Utils.Severity.Trace, "Access Log", loggedinDetails.UserName + " Logged In OK");
                }
                else
                {
                    throw new Exception("Unable to establish Login Details for agent:" + agent_id + " person:" + person_id);
                }
                
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase::LoggedInDetails ERROR (person=" + person_id + ") " + e.Message);
                return null;
            }
            return loggedinDetails;
        }

        /// <summary>
        /// Runs the login-details procedure for the agent and person inside a transaction and maps
        /// the returned row onto a new LoggedInDetails. Despite its name, it does not write the
        /// session; GetLoginDetails stores the result. It returns null when there is no connection,
        /// when no row comes back, or on any exception, which is logged with its stack trace.
        /// </summary>
        public LoggedInDetails GetUserAndSetLoginSession(int agent_id, int person_id)
        {
            LoggedInDetails loggedinDetails = null;

            if (Connection == null) 
                return null;

            IDbTransaction trans = null;
            try
            {
                Command = Connection.CreateCommand();
                // The transaction comes from the base class's BeginTransaction and wraps only the
                // read below. It is committed after the reader has been closed.
                trans = BeginTransaction();

                // 1. Get the user information
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder("SDS_GET_LOGIN_DETAILS");

                cmd.AddINParameter("AGENT_ID", DbType.Int32).Value = agent_id;
                cmd.AddINParameter("PERSON_ID", DbType.Int32).Value = person_id;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);

                IDataReader dr = Command.ExecuteReader();
                // Each row replaces loggedinDetails, so when the procedure returns several rows
                // the last one wins. A "Logged in" lifecycle entry is written for every row. With
                // no rows, the transaction still commits and null is returned.
                while (dr.Read())
                {
                    loggedinDetails = new LoggedInDetails();

                    loggedinDetails.AgentId = agent_id;
                    // The client IP is taken from the current request's REMOTE_ADDR. Outside a
                    // request, HttpContext.Current is null, the access throws, and the method
                    // returns null.
                    loggedinDetails.IpAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                    loggedinDetails.RealName = dr["FULL_NAME"].ToString();
                    loggedinDetails.UserName = dr["USERNAME"].ToString();
                    loggedinDetails.Password = dr["PASSWORD"].ToString();
                    loggedinDetails.AccessLevel = dr["ACCESS_LEVEL_DOMAIN_CODE"].ToString();
                    loggedinDetails.Profile = dr["PROFILE_DOMAIN_CODE"].ToString();
                    loggedinDetails.Language = dr["USE_LANGUAGE"].ToString();
                    // ProfileLegend is not read from the row; it is always set to an empty string.
                    loggedinDetails.ProfileLegend = "";
                    // TimeZone goes through ToString first. A DBNull becomes "", and
                    // Convert.ToInt32("") throws FormatException, so a missing timezone makes the
                    // whole login return null.
                    loggedinDetails.TimeZone = Convert.ToInt32(dr["TIMEZONE_ID"].ToString());
                    // The other integer columns are converted directly. Convert.ToInt32 on DBNull
                    // throws InvalidCastException, so a null in any ID or timezone column also
                    // ends in the catch and a null result.
                    loggedinDetails.ClientId = Convert.ToInt32(dr["CLIENT_ID"]);
                    loggedinDetails.SiteId = Convert.ToInt32(dr["SITE_ID"]);
                    loggedinDetails.PersonId = Convert.ToInt32(dr["PERSON_ID"]);
                    // String columns use ToString, so a DBNull arrives as an empty string instead
                    // of failing.
                    loggedinDetails.EmailAddress = dr["E_MAIL_ADDRESS"].ToString();
                    loggedinDetails.ClientName = dr["CLIENT_NAME"].ToString();
                    loggedinDetails.SiteName = dr["SITE_NAME"].ToString();
                    loggedinDetails.ClientLanguage = dr["CLIENT_LANGUAGE"].ToString();
                    loggedinDetails.SiteLanguage = dr["SITE_LANGUAGE"].ToString();
                    loggedinDetails.ClientTimeZone = Convert.ToInt32(dr["CLIENT_TIMEZONE"]);
                    loggedinDetails.SiteTimeZone = Convert.ToInt32(dr["SITE_TIMEZONE"]);
                    loggedinDetails.UseClientLogo = dr["CLIENT_LOGO"].ToString();
                    loggedinDetails.UseClientLivery = dr["CLIENT_SKIN"].ToString();
                    loggedinDetails.UseSiteLogo = dr["SITE_LOGO"].ToString();
                    loggedinDetails.UseSiteLivery = dr["SITE_SKIN"].ToString();
                    loggedinDetails.UseUserLivery = dr["USER_SKIN"].ToString();
                    loggedinDetails.UserOptions = dr["USER_OPTIONS"].ToString();
                    loggedinDetails.ClientOptions = dr["CLIENT_OPTIONS"].ToString();
                    loggedinDetails.SiteOptions = dr["SITE_OPTIONS"].ToString();
                    loggedinDetails.PersonType = dr["PERSON_TYPE_DOMAIN_CODE"].ToString();

                    // GetUserForPersonId reads the same procedure without writing this entry, so
                    // only this path records a login in the lifecycle history.
                    Utils.WriteLifecycleHistory(loggedinDetails.UserName, "Logged in");
                }

                dr.Close();
                trans.Commit();
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase::LoggedInDetails ERROR (person=" + person_id + ") " + e.Message + " " + e.StackTrace);
                return null;
            }
            return loggedinDetails;
        }

        /// <summary>
        /// Uses the same procedure and mostly the same mapping as GetUserAndSetLoginSession, but as
        /// a plain lookup. It leaves Profile unset and writes no lifecycle history. It still reads
        /// REMOTE_ADDR from the current request, so it too needs a live HttpContext. It returns
        /// null for no connection, no row, or any logged exception.
        /// </summary>
        public LoggedInDetails GetUserForPersonId(int agent_id, int person_id)
        {
            LoggedInDetails loggedinDetails = null;

            if (Connection == null)
                return null;

            IDbTransaction trans = null;
            try
            {
                Command = Connection.CreateCommand();
                trans = BeginTransaction();

                // 1. Get the user information
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder("SDS_GET_LOGIN_DETAILS");

                IDataParameter ParamAgent = cmd.AddINParameter("AGENT_ID", DbType.Int32);
                ParamAgent.Value = agent_id;

                IDataParameter ParamPerson = cmd.AddINParameter("PERSON_ID", DbType.Int32);
                ParamPerson.Value = person_id;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);

                IDataReader dr = Command.ExecuteReader();

                // As in GetUserAndSetLoginSession, later rows overwrite earlier ones. A DBNull in
                // TIMEZONE_ID or any converted numeric column throws into the catch.
                while (dr.Read())
                {
                    loggedinDetails = new LoggedInDetails();

                    loggedinDetails.AgentId = agent_id;
                    loggedinDetails.IpAddress = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
                    loggedinDetails.RealName = dr["FULL_NAME"].ToString();
                    loggedinDetails.UserName = dr["USERNAME"].ToString();
                    loggedinDetails.Password = dr["PASSWORD"].ToString();
                    loggedinDetails.AccessLevel = dr["ACCESS_LEVEL_DOMAIN_CODE"].ToString();
                    loggedinDetails.Language = dr["USE_LANGUAGE"].ToString();
                    loggedinDetails.ProfileLegend = "";
                    loggedinDetails.TimeZone = Convert.ToInt32(dr["TIMEZONE_ID"].ToString());
                    loggedinDetails.ClientId = Convert.ToInt32(dr["CLIENT_ID"]);
                    loggedinDetails.SiteId = Convert.ToInt32(dr["SITE_ID"]);
                    loggedinDetails.PersonId = Convert.ToInt32(dr["PERSON_ID"]);
                    loggedinDetails.EmailAddress = dr["E_MAIL_ADDRESS"].ToString();
                    loggedinDetails.ClientName = dr["CLIENT_NAME"].ToString();
                    loggedinDetails.SiteName = dr["SITE_NAME"].ToString();
                    loggedinDetails.ClientLanguage = dr["CLIENT_LANGUAGE"].ToString();
                    loggedinDetails.SiteLanguage = dr["SITE_LANGUAGE"].ToString();
                    loggedinDetails.ClientTimeZone = Convert.ToInt32(dr["CLIENT_TIMEZONE"]);
                    loggedinDetails.SiteTimeZone = Convert.ToInt32(dr["SITE_TIMEZONE"]);
                    loggedinDetails.UseClientLogo = dr["CLIENT_LOGO"].ToString();
                    loggedinDetails.UseClientLivery = dr["CLIENT_SKIN"].ToString();
                    loggedinDetails.UseSiteLogo = dr["SITE_LOGO"].ToString();
                    loggedinDetails.UseSiteLivery = dr["SITE_SKIN"].ToString();
                    loggedinDetails.UseUserLivery = dr["USER_SKIN"].ToString();
                    loggedinDetails.UserOptions = dr["USER_OPTIONS"].ToString();
                    loggedinDetails.ClientOptions = dr["CLIENT_OPTIONS"].ToString();
                    loggedinDetails.SiteOptions = dr["SITE_OPTIONS"].ToString();
                    loggedinDetails.PersonType = dr["PERSON_TYPE_DOMAIN_CODE"].ToString();
                }

                dr.Close();

                trans.Commit();
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase::LoggedInDetails ERROR (person=" + person_id + ") " + e.Message + " " + e.StackTrace);
                return null;
            }
            return loggedinDetails;
        }

        // Organisations
        public IDataReader GetOrganisationList(LoggedInDetails login)
        {
            // The shortest overload sends no specific client, no extra client (both 0) and the
            // filter "ALL" to the four-argument overload.
            return GetOrganisationList(login, 0, 0, "ALL"); //get all the possible organisation
        }

        /// <summary>
        /// Narrows the call to one client while keeping the "ALL" filter and an extra client of 0.
        /// </summary>
        public IDataReader GetOrganisationList(LoggedInDetails login, int specificClient)
        {
            return GetOrganisationList(login, specificClient, 0, "ALL"); //get all the possible organisation
        }

        /// <summary>
        /// Takes a caller-chosen filter and sends an extra client of 0.
        /// </summary>
        public IDataReader GetOrganisationList(LoggedInDetails login, int specificClient, string filter)
        {
            return GetOrganisationList(login, specificClient, 0, filter); //get all the possible organisation
        }

        /// <summary>
        /// Runs the clients procedure and returns its open reader for the caller to read and close.
        /// The shorter overloads send 0 in SPECIFIC_CLIENT and EXTRA_CLIENT when they have no
        /// value, and "ALL" as their default FILTER; the procedure decides what those values
        /// select. Returns null on no connection or after logging an exception.
        /// </summary>
        public IDataReader GetOrganisationList(LoggedInDetails login, int specificClient, int extraClient, string filter)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CLIENTS");

                cmd.AddINParameter("SPECIFIC_CLIENT", DbType.Int32).Value = specificClient;
                cmd.AddINParameter("EXTRA_CLIENT", DbType.Int32).Value = extraClient;
                cmd.AddINParameter("FILTER", DbType.String).Value = filter;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetOrganisationList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Calls the same procedure as GetOrganisationList for one client, but sends FILTER as an
        /// empty string instead of "ALL". Its results therefore match GetOrganisationList(login,
        /// client, ""), not the two-argument overload.
        /// </summary>
        public IDataReader GetIndividualOrganisation(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CLIENTS");

                IDataParameter SpecificClient = cmd.AddINParameter("SPECIFIC_CLIENT", DbType.Int32);
                SpecificClient.Value = client;

                cmd.AddINParameter("EXTRA_CLIENT", DbType.Int32).Value = 0;
                cmd.AddINParameter("FILTER", DbType.String).Value = "";

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualOrganisation: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Prepares the client update with only SPECIFIC_CLIENT filled in and returns the builder
        /// without running Generate. The field values and the execution are added by the caller.
        /// Null means no connection or a logged exception.
        /// </summary>
        public IStoredProcedureBuilder UpdateOrganisation(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_CLIENT");

                IDataParameter SpecificClient = cmd.AddINParameter("SPECIFIC_CLIENT", DbType.Int32);
                SpecificClient.Value = client;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateOrganisation: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the insert builder with no parameters at all. Every value for the new client is
        /// added by the caller before it is generated and run.
        /// </summary>
        public IStoredProcedureBuilder InsertOrganisation(LoggedInDetails login)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_CLIENT");

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertOrganisation: " + e.Message);
                return null;
            }
        }

        // Supporting Orgs
        public IDataReader GetSupportingOrgList(LoggedInDetails login, int client)
        {
            // Lists the supporting organisations of one client, sending SPECIFIC_SITE as 0;
            // GetIndividualSupportingOrg sends a real site ID to the same procedure. Returns the
            // open reader, or null on no connection or a logged exception.
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SUPPORTING_ORGS");

                IDataParameter SelectedClient = cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32);
                SelectedClient.Value = client;

                IDataParameter SpecificSite = cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32);
                SpecificSite.Value = 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);

                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetSupportingOrgList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the same call as GetSupportingOrgList, but with the given site in SPECIFIC_SITE in
        /// place of 0. The caller reads and closes the reader.
        /// </summary>
        public IDataReader GetIndividualSupportingOrg(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SUPPORTING_ORGS");

                IDataParameter SelectedClient = cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32);
                SelectedClient.Value = client;

                IDataParameter SpecificSite = cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32);
                SpecificSite.Value = site;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);

                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualSupportingOrg: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the builder for a new supporting organisation under the given client, with only
        /// CLIENT_ID set and nothing executed.
        /// </summary>
        public IStoredProcedureBuilder InsertSupportingOrg(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_SUPPORTING_ORG");

                IDataParameter Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Client.Value = client;
                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertSupportingOrg: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder keyed by CLIENT_ID and SPECIFIC_SITE. The list and detail
        /// readers name the client parameter SELECTED_CLIENT, while the insert and update
        /// procedures take CLIENT_ID, so code copying values between them must rename it.
        /// </summary>
        public IStoredProcedureBuilder UpdateSupportingOrg(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_SUPPORTING_ORG");

                IDataParameter Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Client.Value = client;

                IDataParameter SpecificSite = cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32);
                SpecificSite.Value = site;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpddateSupportingOrg: " + e.Message);
                return null;
            }
        }

        // Customers
        public IDataReader GetCustomerList(LoggedInDetails login, int client)
        {
            // Returns all customers of a client by delegating with the site and extra site both
            // set to 0.
            return GetCustomerList(login, client, 0, 0); //get all the possible customers
        }

        /// <summary>
        /// Runs the customers procedure for a client, with an optional specific site and an extra
        /// site, and returns its open reader or null. GetIndividualCustomer and GetIndividualSite
        /// send this same call with EXTRA_SITE 0, so GetCustomerList(login, c, s, 0) returns the
        /// same rows as both.
        /// </summary>
        public IDataReader GetCustomerList(LoggedInDetails login, int client, int site, int extraSite)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CUSTOMERS");

                cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32).Value = client;
                cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32).Value = site;
                cmd.AddINParameter("EXTRA_SITE", DbType.Int32).Value = extraSite;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetCustomerList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the same call as GetIndividualSite: the customers procedure with the given client
        /// and site and EXTRA_SITE 0. Returns the open reader or null.
        /// </summary>
        public IDataReader GetIndividualCustomer(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
            {
                return null;
            }

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CUSTOMERS");

                cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32).Value = client;
                cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32).Value = site;
                cmd.AddINParameter("EXTRA_SITE", DbType.Int32).Value = 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualCustomer: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The builder targets SDS_INSERT_SITE with only CLIENT_ID set; the customer's fields and
        /// the execution are left to the caller.
        /// </summary>
        public IStoredProcedureBuilder InsertCustomer(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_SITE");

                IDataParameter Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Client.Value = client;
                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertCustomer: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder on SDS_UPDATE_SITE keyed by CLIENT_ID and SPECIFIC_SITE, for
        /// the caller to finish and run.
        /// </summary>
        public IStoredProcedureBuilder UpdateCustomer(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_SITE");

                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32).Value = site;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateCustomer: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads the key values of one customer. The customer argument is sent as SITE_ID, in line
        /// with the customer procedures above, which address a customer by its site. Returns the
        /// open reader or null.
        /// </summary>
        public IDataReader GetCustomerKeyValues(LoggedInDetails login, int customer)
        {
            if (Connection == null)
            {
                return null;
            }

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CUSTOMER_KEY_VALUES");

                IDataParameter SiteId = cmd.AddINParameter("SITE_ID", DbType.Int32);
                SiteId.Value = customer;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetCustomerKeyValues: " + e.Message);
                return null;
            }
        }

        // Factories
        public IDataReader GetFactoryList(LoggedInDetails login, int client)
        {
            // Lists a client's factories with SPECIFIC_SITE 0; GetIndividualFactory sends a real
            // site to the same procedure. Returns the open reader or null.
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_FACTORIES");

                IDataParameter ParamClient = cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamSite = cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32);
                ParamSite.Value = 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetFactoryList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads one factory by client and site from the factories procedure and returns the open
        /// reader, or null after logging.
        /// </summary>
        public IDataReader GetIndividualFactory(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_FACTORIES");

                IDataParameter ParamClient = cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamSite = cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32);
                ParamSite.Value = site;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualFactory: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the builder for a new factory under the given client, with only CLIENT_ID set
        /// and nothing executed.
        /// </summary>
        public IStoredProcedureBuilder InsertFactory(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_FACTORY");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;
                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertFactory: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder on SDS_UPDATE_FACTORY keyed by CLIENT_ID and SPECIFIC_SITE,
        /// for the caller to complete.
        /// </summary>
        public IStoredProcedureBuilder UpdateFactory(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_FACTORY");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                IDataParameter Param_Site = cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32);
                Param_Site.Value = site;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateFactory: " + e.Message);
                return null;
            }
        }

        // Users
        public IDataReader GetUserList(LoggedInDetails login, int client, int site)
        {
            // Returns all people for a client and site by delegating with EXTRA_PERSON 0.
            return GetUserList(login, client, site, 0); //get all the possible users
        }

        /// <summary>
        /// Runs the people procedure for a client and site, plus an optional extra person, and
        /// returns its open reader or null. CheckDTypeLicenseQualification calls the same procedure
        /// with all three values set to 0 to count the people it sees.
        /// </summary>
        public IDataReader GetUserList(LoggedInDetails login, int client, int site, int extra_person)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_PEOPLE");

                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                cmd.AddINParameter("EXTRA_PERSON", DbType.Int32).Value = extra_person;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetUserList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Has the same parameter shape and error handling as GetUserList, but calls the supporters
        /// procedure. GetSupporterListExtended differs only in the procedure name.
        /// </summary>
        public IDataReader GetSupporterList(LoggedInDetails login, int client, int site, int extraPerson)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SUPPORTERS");

                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                cmd.AddINParameter("EXTRA_PERSON", DbType.Int32).Value = extraPerson;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetSupporterList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The same call as GetSupporterList, made to SDS_GET_SUPPORTERS_EXTENDED instead; the
        /// caller reads and closes the returned reader.
        /// </summary>
        public IDataReader GetSupporterListExtended(LoggedInDetails login, int client, int site, int extraPerson)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SUPPORTERS_EXTENDED");

                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                cmd.AddINParameter("EXTRA_PERSON", DbType.Int32).Value = extraPerson;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetSupporterListExtended: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads one person by client, site and SPECIFIC_PERSON. On failure it logs the stack trace
        /// as well as the message and returns null.
        /// </summary>
        public IDataReader GetIndividualUser(LoggedInDetails login, int client, int site, int user)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_PERSON");

                IDataParameter ParamClient = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamSite = cmd.AddINParameter("SITE_ID", DbType.Int32);
                ParamSite.Value = site;

                IDataParameter ParamPerson = cmd.AddINParameter("SPECIFIC_PERSON", DbType.Int32);
                ParamPerson.Value = user;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualUser: " + e.Message + "\n" + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Reads the default owner for a client and site as an open reader. On failure it logs the
        /// message and stack trace and returns null.
        /// </summary>
        public IDataReader GetDefaultOwner(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_DEFAULT_OWNER");

                IDataParameter ParamClient = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamSite = cmd.AddINParameter("SITE_ID", DbType.Int32);
                ParamSite.Value = site;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualUser: " + e.Message + "\n" + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Prepares a self-registration insert. CLIENT_ID and SITE_ID are always the fixed values 1
        /// held in the locals above, while the username, password and names come from the caller.
        /// The builder is returned for the caller to run; null means no connection or a logged
        /// exception.
        /// </summary>
        public IStoredProcedureBuilder NewRegistration(LoggedInDetails login, string username, string password, string first_name, string last_name)
        {
            int client_id = 1;
            int site_id = 1;

            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_NEW_REGISTRATION");

                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client_id;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site_id;
                cmd.AddINParameter("USERNAME", DbType.String).Value = username;
                cmd.AddINParameter("PASSWORD", DbType.String).Value = password;
                cmd.AddINParameter("FIRST_NAME", DbType.String).Value = first_name;
                cmd.AddINParameter("LAST_NAME", DbType.String).Value = last_name;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertPerson: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the builder for confirming a registered person by PERSON_ID. The "New
        /// Registrations" trace line reads "Added" as soon as the builder is prepared, before the
        /// caller has executed anything, so the trace alone does not show the confirmation ran.
        /// </summary>
        public IStoredProcedureBuilder ConfirmPerson(LoggedInDetails login, int personId)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_CONFIRM_PERSON");

                cmd.AddINParameter("PERSON_ID", DbType.Int32).Value = personId;
                Utils.DebugTrace(Utils.Severity.Trace, "New Registrations", "Added " + personId);
                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "ConfirmPerson: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the builder for a new person under the given client and site, with only those
        /// two IDs set.
        /// </summary>
        public IStoredProcedureBuilder InsertPerson(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_PERSON");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                IDataParameter Param_Site = cmd.AddINParameter("SITE_ID", DbType.Int32);
                Param_Site.Value = site;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertPerson: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder keyed by client, site and SPECIFIC_PERSON. These three values
        /// are the only parameters this method adds.
        /// </summary>
        public IStoredProcedureBuilder UpdatePerson(LoggedInDetails login, int client, int site, int person)
        {
            if (Connection == null)
                return null;

            int agentId = login.AgentId;
            int personId = login.PersonId;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_PERSON");

                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                cmd.AddINParameter("SPECIFIC_PERSON", DbType.Int32).Value = person;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdatePerson: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The builder targets SDS_CREATE_STICKY_NOTE with CLIENT_ID and SITE_ID set; the note's
        /// content and the execution are left to the caller.
        /// </summary>
        public IStoredProcedureBuilder InsertNotice(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_CREATE_STICKY_NOTE");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                IDataParameter Param_Site = cmd.AddINParameter("SITE_ID", DbType.Int32);
                Param_Site.Value = site;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertNotice: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder on SDS_UPDATE_STICKY_NOTE keyed by client, site and NOTE_ID.
        /// </summary>
        public IStoredProcedureBuilder UpdateNotice(LoggedInDetails login, int client, int site, int note)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_STICKY_NOTE");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                IDataParameter Param_Site = cmd.AddINParameter("SITE_ID", DbType.Int32);
                Param_Site.Value = site;

                IDataParameter Param_Note = cmd.AddINParameter("NOTE_ID", DbType.Int32);
                Param_Note.Value = note;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateNotice: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads one notice by NOTICE_ID, taking the client and site from login.ClientId and
        /// login.SiteId rather than from arguments, with SHOW_ALL 0. Returns the open reader or
        /// null.
        /// </summary>
        public IDataReader GetIndividualNotice(LoggedInDetails login, int notice)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_NOTICES");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = login.ClientId;

                IDataParameter Param_Site = cmd.AddINParameter("SITE_ID", DbType.Int32);
                Param_Site.Value = login.SiteId;

                IDataParameter Param_Note = cmd.AddINParameter("NOTICE_ID", DbType.Int32);
                Param_Note.Value = notice;

                cmd.AddINParameter("SHOW_ALL", DbType.Int32).Value = 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualNotice: " + e.Message);
                return null;
            }
        }

        public DataView GetNoticeList(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;
            // Delegates with showAll false, which the full overload sends as SHOW_ALL 0. The
            // connection check is repeated there.
            return GetNoticeList(login, client, site, false);
        }

        /// <summary>
        /// Loads notices for a client and site into a DataSet through a data adapter and returns a
        /// DataView over the single table, renamed STICKY_NOTES. The result is disconnected, unlike
        /// the reader methods, so nothing needs closing. showAll true sends SHOW_ALL 1 and false
        /// sends 0. Returns null after logging if anything fails.
        /// </summary>
        public DataView GetNoticeList(LoggedInDetails login, int client, int site, bool showAll)
        {
            if (Connection == null)
                return null;
            IDbTransaction trans = null;

            try
            {
                // The transaction begins before the command is built. The finally block commits it
                // on success. The catch rolls it back and sets trans to null, so the finally then
                // skips the commit.
                trans = BeginTransaction();
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_NOTICES");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                IDataParameter Param_Site = cmd.AddINParameter("SITE_ID", DbType.Int32);
                Param_Site.Value = site;

                IDataParameter Param_Note = cmd.AddINParameter("NOTICE_ID", DbType.Int32);
                // NOTICE_ID is sent as 0 here, where GetIndividualNotice sends a real notice ID to
                // the same procedure.
                Param_Note.Value = 0;

                cmd.AddINParameter("SHOW_ALL", DbType.Int32).Value = showAll ? 1 : 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDbDataAdapter GetMetaData = CreateDataAdapter(Command);
                DataSet dataSet = new DataSet("NOTICES");
                GetMetaData.Fill(dataSet);
                // Fill names the first result table "Table", and renaming it lets the view look it
                // up by a fixed name. A procedure that returns no result set leaves Tables empty,
                // so Tables[0] throws into the catch.
                dataSet.Tables[0].TableName = "STICKY_NOTES";
                return new DataView(dataSet.Tables["STICKY_NOTES"]);
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetNoticeList: " + e.Message);
                trans.Rollback();
                trans = null;
                return null;
            }
            finally
            {
                if (trans != null)
                    trans.Commit(); // this way can return in body of method
            }
        }

        /// <summary>
        /// Reads one site through the customers procedure with EXTRA_SITE 0. GetAddressForSite
        /// builds its HTML address from this reader.
        /// </summary>
        public IDataReader GetIndividualSite(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
            {
                return null;
            }

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CUSTOMERS");

                cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32).Value = client;
                cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32).Value = site;
                cmd.AddINParameter("EXTRA_SITE", DbType.Int32).Value = 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualSite: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// A static helper that opens its own UserDatabase, reads the site, and formats the client
        /// name, three address lines, postcode and switchboard number as HTML-encoded lines joined
        /// by &lt;br&gt;. Each row overwrites the previous result, so with several rows the last
        /// one is used and with none the result is empty. Any exception is logged and an empty
        /// string is returned.
        /// </summary>
        public static string GetAddressForSite(LoggedInDetails login, int client, int site)
        {
            try
            {
                UserDatabase defaultDb = new UserDatabase();
                defaultDb.OpenDatabase();

                IDataReader rs = defaultDb.GetIndividualSite(login, client, site);

                if (rs == null)
                    return "";

                string address = "";

                // Enumerating through IEnumerable yields one DbDataRecord per row when the reader
                // is a DbDataReader. A reader of another kind fails the cast or the enumeration
                // and ends in the catch.
                foreach (DbDataRecord dbRecord in rs as System.Collections.IEnumerable)
                {
                    // Indexing a record returns DBNull, not null, for a database null, and
                    // DBNull.ToString() is empty. Nulls therefore still come out as empty strings
                    // through ToString.
                    string orgName = dbRecord["CLIENT_NAME"] != null ? dbRecord["CLIENT_NAME"].ToString() : "";
                    string address1 = dbRecord["ADDRESS"] != null ? dbRecord["ADDRESS"].ToString() : "";
                    string address2 = dbRecord["ADDRESS2"] != null ? dbRecord["ADDRESS2"].ToString() : "";
                    string address3 = dbRecord["ADDRESS3"] != null ? dbRecord["ADDRESS3"].ToString() : "";
                    string postcode = dbRecord["POST_CODE"] != null ? dbRecord["POST_CODE"].ToString() : "";
                    string phoneNumber = dbRecord["SWITCHBOARD"] != null ? dbRecord["SWITCHBOARD"].ToString() : "";

                    // Each field is HTML-encoded, so a & or < in the data appears as &amp; or
                    // &lt;, while the <br> separators stay as markup. For example, name A, lines
                    // B, empty and C, postcode D and phone E give A<br>B<br><br>C D<br>E.
                    address = HttpUtility.HtmlEncode(orgName);
                    address += "<br>" + HttpUtility.HtmlEncode(address1);
                    address += "<br>" + HttpUtility.HtmlEncode(address2);
                    address += "<br>" + HttpUtility.HtmlEncode(address3) + " " + HttpUtility.HtmlEncode(postcode);
                    address += "<br>" + HttpUtility.HtmlEncode(phoneNumber);
                }

                defaultDb.CloseDatabase();
                return address;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UserDatabase.GetAddressForSite ERROR - " + e.Message);
            }
            return "";
        }

        // Contracts
        public IDataReader GetContractList(LoggedInDetails login, int client, int site)
        {
            // Returns the contracts for a client and site as an open reader, or null on no
            // connection or after logging an exception.
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CONTRACTS");

                cmd.AddINParameter("SELECTED_CLIENT", DbType.Int32).Value = client;
                cmd.AddINParameter("SPECIFIC_SITE", DbType.Int32).Value = site;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetContractList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads one contract by ID alone, through the single-contract procedure rather than the
        /// list procedure. The caller reads and closes the reader.
        /// </summary>
        public IDataReader GetIndividualContract(LoggedInDetails login, int contract)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_CONTRACT");

                cmd.AddINParameter("SPECIFIC_CONTRACT", DbType.Int32).Value = contract;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualContract: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the contract insert builder with no parameters; every value is added by the
        /// caller.
        /// </summary>
        public IStoredProcedureBuilder InsertContract(LoggedInDetails login)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_CONTRACT");

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertContract: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder keyed by SPECIFIC_CONTRACT, for the caller to complete and
        /// run.
        /// </summary>
        public IStoredProcedureBuilder UpdateContract(LoggedInDetails login, int contract)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_CONTRACT");

                cmd.AddINParameter("SPECIFIC_CONTRACT", DbType.Int32).Value = contract;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateContract: " + e.Message);
                return null;
            }
        }

        // Job Data
        public DataSet HasNewTickets(LoggedInDetails login)
        {
            // Fills a DataSet named OPEN from SDS_OPEN_FOR_USER inside a transaction and commits
            // after the fill. Unlike the methods above, a missing connection throws instead of
            // returning null. There is no catch, so database errors reach the caller.
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();
            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_OPEN_FOR_USER");
            IDbTransaction trans = BeginTransaction();

            cmd.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter getMetaData = CreateDataAdapter(Command);
            DataSet dataSet = new DataSet("OPEN");
            getMetaData.Fill(dataSet);

            trans.Commit();

            return dataSet;
        }

        /// <summary>
        /// Uses the same DataSet-in-transaction pattern as HasNewTickets, on the ticket summary
        /// graph procedure. A missing connection throws, errors propagate, and the tables keep the
        /// adapter's default names.
        /// </summary>
        public DataSet HasNewTicketsGraph(LoggedInDetails login)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();
            IDbTransaction trans = BeginTransaction();
            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GRAPH_TICKET_SUMMARY");

            cmd.Generate(ExecuteMode.ExecuteReader, Command);

            IDbDataAdapter getMetaData = base.CreateDataAdapter(Command);
            DataSet dataSet = new DataSet("OPEN");
            getMetaData.Fill(dataSet);

            trans.Commit();

            return dataSet;
        }

        /// <summary>
        /// Lists a client's service elements with SERVICE_ELEMENT_ID 0. The error handling is
        /// mixed: a missing connection throws, but failures after that are logged and return null.
        /// </summary>
        public IDataReader GetServElemsList(LoggedInDetails login, int client)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SERV_ELEMS");

                IDataParameter ParamClient = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamServElem = cmd.AddINParameter("SERVICE_ELEMENT_ID", DbType.Int32);
                ParamServElem.Value = 0;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetServElemsList: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The same call as GetServElemsList, but with a real SERVICE_ELEMENT_ID, so one element is
        /// read. It keeps the same throw-or-null error handling.
        /// </summary>
        public IDataReader GetIndividualServElem(LoggedInDetails login, int client, int servElem)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SERV_ELEMS");

                IDataParameter ParamClient = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamServElem = cmd.AddINParameter("SERVICE_ELEMENT_ID", DbType.Int32);
                ParamServElem.Value = servElem;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualServElem: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the builder for a new service element under the given client, with only
        /// CLIENT_ID set.
        /// </summary>
        public IStoredProcedureBuilder InsertServElem(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_INSERT_SERV_ELEM");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "InsertServElem: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an update builder keyed by CLIENT_ID and SERVICE_ELEMENT_ID, for the caller to
        /// complete.
        /// </summary>
        public IStoredProcedureBuilder UpdateServElem(LoggedInDetails login, int client, int servElem)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_SERV_ELEM");

                IDataParameter Param_Client = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                Param_Client.Value = client;

                IDataParameter Param_ServElem = cmd.AddINParameter("SERVICE_ELEMENT_ID", DbType.Int32);
                Param_ServElem.Value = servElem;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateServElem: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Takes the same client and element parameters as GetIndividualServElem but calls
        /// SDS_GET_COMP_SERV_ELEMS. A missing connection throws; other failures are logged and
        /// return null.
        /// </summary>
        public IDataReader GetIndividualComputerServElem(LoggedInDetails login, int client, int servElem)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_COMP_SERV_ELEMS");

                IDataParameter ParamClient = cmd.AddINParameter("CLIENT_ID", DbType.Int32);
                ParamClient.Value = client;

                IDataParameter ParamServElem = cmd.AddINParameter("SERVICE_ELEMENT_ID", DbType.Int32);
                ParamServElem.Value = servElem;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();

                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetIndividualServElem: " + e.Message);
                return null;
            }
        }

        // System Parameters

        public IDataReader GetSystemParameters(string parameter)
        {
            // Sends 0 for agent, client and site along with the parameter name.
            return GetSystemParameters(0, 0, 0, parameter);
        }

        /// <summary>
        /// Reads a named system parameter for the given agent, client and site and returns its open
        /// reader. It needs no caller login, because a fresh LoggedInDetails is passed to the
        /// builder. The name is sized at 20 characters. A missing connection throws; other errors
        /// are logged with the stack trace and give null.
        /// </summary>
        public IDataReader GetSystemParameters(int agent, int client, int site, string parameter)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            try
            {
                LoggedInDetails login = new LoggedInDetails();
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_SYSTEM_PARAMETERS");

                cmd.AddINParameter("AGENT_ID", DbType.Int32).Value = agent;
                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                cmd.AddINParameter("PARAMETER_NAME", DbType.String, 20).Value = parameter;

                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetSystemParameters: " + e.Message + " " + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Prepares a system parameter update keyed by SPECIFIC_AGENT_ID, client, site and name,
        /// with the name sized at 100 characters and the value at 40. The builder is returned for
        /// the caller to run.
        /// </summary>
        public IStoredProcedureBuilder UpdateSystemParameter(LoggedInDetails login, int agent, int client, int site, string parameter, string val)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_UPDATE_SYSTEM_PARAMETER");

                cmd.AddINParameter("SPECIFIC_AGENT_ID", DbType.Int32).Value = agent;
                cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                cmd.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                cmd.AddINParameter("PARAMETER_NAME", DbType.String, 100).Value = parameter;
                cmd.AddINParameter("PARAMETER_VALUE", DbType.String, 40).Value = val;

                return cmd;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "UpdateSystemParameter: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns an open reader over the licence keys using a fresh LoggedInDetails. A missing
        /// connection throws; other failures are logged and return null.
        /// </summary>
        public IDataReader GetLicenceKeys()
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            try
            {
                LoggedInDetails login = new LoggedInDetails();
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_LICENCE_KEYS");
                cmd.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader result = Command.ExecuteReader();
                return result;
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetLicencekeys: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// A process-wide cache of DTypeQualData entries keyed by the agent ID as a string.
        /// CheckDTypeLicenseQualification creates it lazily, and nothing in this class removes
        /// entries.
        /// </summary>
        private static Hashtable dtypeQualDataCache = null;
        /// <summary>
        /// Shared by all agents and set after each check that completes. It starts one year in the
        /// past, so the first check in a process always runs the query. Because it is global, a
        /// check for one agent also restarts the 60-second window for the others.
        /// </summary>
        private static DateTime lastTimeChecked = DateTime.Now.AddYears(-1); 

        /// <summary>
        /// The cached result for one agent: the total row count from the last query and the support
        /// and end-user counts derived from it.
        /// </summary>
        private class DTypeQualData
        {
            public int LastCount;
            public int SupportUsers;
            public int EndUsers;
            public DTypeQualData()
            {
                LastCount = 0;
                SupportUsers = 0;
                EndUsers = 0;
            }
        }

        /// <summary>
        /// Counts the agent's support users and end users, and returns false when either count
        /// exceeds CalsaViaDatabase.MaxSupport or MaxEndUser. Those limits are also handed back
        /// through MaxSupp and MaxEndUser. The counts come from the cache when the last check was
        /// under 60 seconds ago; otherwise they come from SDS_GET_PEOPLE with all IDs 0, and the
        /// database is opened and closed here. Any exception is swallowed and the method returns
        /// true.
        /// </summary>
        public bool CheckDTypeLicenseQualification(LoggedInDetails login, ref int supportUsers, ref int endUsers, ref int MaxSupp, ref int MaxEndUser)
        {
            bool result = true;
            // The ref counts are zeroed first because the counting loops below add to them rather
            // than assign them.
            supportUsers = 0;
            endUsers = 0;

            if (dtypeQualDataCache == null)
            {
                dtypeQualDataCache = new Hashtable();
            }

            try
            {
                TimeSpan timeelapsed = DateTime.Now - lastTimeChecked;
                bool usedCache = false;

                // Fast path: within 60 seconds of the last completed check, for any agent, and
                // with an entry for this agent, the stored counts are reused and no query runs.
                if (timeelapsed.TotalSeconds < 60)
                {
                    if (dtypeQualDataCache[login.AgentId.ToString()] != null)
                    {
                        DTypeQualData dciDataCached = dtypeQualDataCache[login.AgentId.ToString()] as DTypeQualData;
                        supportUsers = dciDataCached.SupportUsers;
                        endUsers = dciDataCached.EndUsers;
                        usedCache = true;
                    }
                }

                if (!usedCache)
                {
                    // The method opens the connection itself here and closes it at the end of this
                    // branch, so callers need not have opened it.
                    OpenDatabase();

                    IStoredProcedureBuilder cmd = null;
                    IDbTransaction trans = null;

                    Command = Connection.CreateCommand();
                    trans = Connection.BeginTransaction();

                    cmd = CreateStoredProcedureBuilder(login, "SDS_GET_PEOPLE");

                    cmd.AddINParameter("CLIENT_ID", DbType.Int32).Value = 0;
                    cmd.AddINParameter("SITE_ID", DbType.Int32).Value = 0;
                    cmd.AddINParameter("EXTRA_PERSON", DbType.Int32).Value = 0;

                    cmd.Generate(ExecuteMode.ExecuteReader, Command);
                    IDbDataAdapter getMetaData = CreateDataAdapter(Command);
                    DataSet dataSet = new DataSet("PEOPLE");
                    getMetaData.Fill(dataSet);
                    // The first table is renamed so the DataView can fetch it by name. A procedure
                    // returning no table makes Tables[0] throw into the swallowing catch.
                    dataSet.Tables[0].TableName = "PEOPLE";
                    trans.Commit();

                    using (DataView dvPeople = new DataView(dataSet.Tables["PEOPLE"]))
                    {
                        if (dtypeQualDataCache[login.AgentId.ToString()] != null)
                        {
                            DTypeQualData dciDataCached = dtypeQualDataCache[login.AgentId.ToString()] as DTypeQualData;
                            int lastCount = dciDataCached.LastCount;

                            // The rows are recounted only when the row count differs from the
                            // cached LastCount; when the counts are equal, the cached support and
                            // end-user figures are reused. For example, a cached LastCount of 15
                            // and a query returning 15 rows skips the loop.
                            if (lastCount != dvPeople.Count)
                            {
                                foreach (DataRowView dr in dvPeople)
                                {
                                    // Types are compared in upper case. SUPP counts as a support
                                    // user and CLIENT as an end user; any other code adds to
                                    // neither count but still adds to LastCount through
                                    // dvPeople.Count.
                                    string personType = dr["PERSON_TYPE_DOMAIN_CODE"].ToString().ToUpper();
                                    switch (personType)
                                    {
                                        case "SUPP":
                                            supportUsers++;
                                            break;
                                        case "CLIENT":
                                            endUsers++;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                dciDataCached.LastCount = dvPeople.Count;
                                dciDataCached.SupportUsers = supportUsers;
                                dciDataCached.EndUsers = endUsers;
                            }
                            else
                            {
                                supportUsers = dciDataCached.SupportUsers;
                                endUsers = dciDataCached.EndUsers;
                            }
                        }
                        else
                        {
                            // On the first query for this agent, the entry is stored in the cache
                            // before counting and filled in after the loop.
                            DTypeQualData dciData = new DTypeQualData();
                            dtypeQualDataCache[login.AgentId.ToString()] = dciData;

                            foreach (DataRowView dr in dvPeople)
                            {
                                string personType = dr["PERSON_TYPE_DOMAIN_CODE"].ToString().ToUpper();
                                switch (personType)
                                {
                                    case "SUPP":
                                        supportUsers++;
                                        break;
                                    case "CLIENT":
                                        endUsers++;
                                        break;
                                    default:
                                        break;
                                }
                            }
                            dciData.LastCount = dvPeople.Count;
                            dciData.SupportUsers = supportUsers;
                            dciData.EndUsers = endUsers;
                        }
                    }

                    CloseDatabase();
                }

                // Example: 3 SUPP rows and 10 CLIENT rows against limits of 5 and 8 give
                // supportUsers 3 and endUsers 10; 10 is greater than 8, so the method returns
                // false. A count equal to its limit still passes.
                MaxSupp = CalsaViaDatabase.MaxSupport;
                MaxEndUser = CalsaViaDatabase.MaxEndUser;
                if (supportUsers > MaxSupp || endUsers > MaxEndUser)
                {
                    result = false;
                }
                // Set only when the check completes without an exception, so a failing check keeps
                // the previous timestamp and the cache window with it.
                lastTimeChecked = DateTime.Now;
            }
            catch (Exception)
            {
                // Assume that the whole thing's an error. No point having an galraria license without a database.
            }
            return result;
        }

        /// <summary>
        /// Fills a DataSet with access-log rows between start and end for SPECIFIC_AGENT_ID inside
        /// a transaction; the table keeps the adapter's default name. A missing connection throws,
        /// and with no catch, errors reach the caller.
        /// </summary>
        public DataSet GetAccessLog(LoggedInDetails login, DateTime start, DateTime end, int agentId)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();
            IDbTransaction trans = BeginTransaction();

            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_ACCESS_LOG");

            IDataParameter ParamStartDate = cmd.AddINParameter("START_DATE", DbType.DateTime);
            ParamStartDate.Value = start;

            IDataParameter ParamEndDate = cmd.AddINParameter("END_DATE", DbType.DateTime);
            ParamEndDate.Value = end;

            IDataParameter ParamSpecificAgent = cmd.AddINParameter("SPECIFIC_AGENT_ID", DbType.Int32);
            ParamSpecificAgent.Value = agentId;
            
            cmd.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter getMetaData = CreateDataAdapter(Command);
            DataSet dataSet = new DataSet("OPEN");
            getMetaData.Fill(dataSet);

            trans.Commit();
            
            return dataSet;
        }

        /// <summary>
        /// Uses the same shape as GetAccessLog, with start, end and SPECIFIC_AGENT_ID, on the agent
        /// report procedure. It commits after the fill and lets errors propagate.
        /// </summary>
        public DataSet GetAgentLog(LoggedInDetails login, DateTime start, DateTime end, int agentId)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();
            IDbTransaction trans = BeginTransaction();

            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_GET_AGENT_REPORT");

            cmd.AddINParameter("START_DATE", DbType.DateTime).Value = start;
            cmd.AddINParameter("END_DATE", DbType.DateTime).Value = end;
            cmd.AddINParameter("SPECIFIC_AGENT_ID", DbType.Int32).Value = agentId;

            cmd.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter getMetaData = CreateDataAdapter(Command);
            DataSet dataSet = new DataSet("OPEN");
            getMetaData.Fill(dataSet);

            trans.Commit();

            return dataSet;
        }

        /// <summary>
        /// Reads the valid-organisations report into a DataSet and returns a DataView on its first
        /// table, renamed ORGANISATIONS. GetValidOrganisations2 returns the same procedure's rows
        /// as an open reader instead.
        /// </summary>
        public DataView GetValidOrganisations(LoggedInDetails login)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();
            IDbTransaction trans = BeginTransaction();

            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_REPORT_VALID_ORGANISATIONS");

            cmd.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter getMetaData = CreateDataAdapter(Command);
            DataSet dataSet = new DataSet("ORGANISATIONS");
            getMetaData.Fill(dataSet);

            dataSet.Tables[0].TableName = "ORGANISATIONS";
            DataView dsOrgs = new DataView(dataSet.Tables["ORGANISATIONS"]);

            trans.Commit();
            
            return dsOrgs;
        }

        /// <summary>
        /// The reader form of GetValidOrganisations, run without a transaction; the caller must
        /// read and close the reader. A missing connection throws, and with no catch, errors
        /// propagate.
        /// </summary>
        public IDataReader GetValidOrganisations2(LoggedInDetails login)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();

            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_REPORT_VALID_ORGANISATIONS");

            cmd.Generate(ExecuteMode.ExecuteReader, Command);

            IDataReader result = Command.ExecuteReader();
            return result;
        }

        /// <summary>
        /// Reads the valid-supporters report inside a transaction and returns a disconnected
        /// DataView on its first table, renamed SUPPORTERS. A missing connection throws and other
        /// errors propagate.
        /// </summary>
        public DataView GetValidSupportUsers(LoggedInDetails login)
        {
            if (Connection == null)
                throw new Exception("Could not establish database Connection");

            Command = Connection.CreateCommand();
            IDbTransaction trans = BeginTransaction();

            IStoredProcedureBuilder cmd = CreateStoredProcedureBuilder(login, "SDS_REPORT_VALID_SUPPORTERS");

            cmd.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter getMetaData = CreateDataAdapter(Command);
            DataSet dataSet = new DataSet("SUPPORTERS");
            getMetaData.Fill(dataSet);

            dataSet.Tables[0].TableName = "SUPPORTERS";
            DataView dsSuppers = new DataView(dataSet.Tables["SUPPORTERS"]);

            trans.Commit();

            return dsSuppers;
        }
    }
}
