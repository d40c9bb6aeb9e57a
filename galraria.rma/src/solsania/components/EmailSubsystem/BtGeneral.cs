using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections;
using System.Web;
using solsania.components;
using galraria.rma;

namespace solsania.components.EmailSubsystem
{
	/// <summary>
	/// Summary description for Pop3Message.
	/// </summary>
	public class Pop3Message
	{
		public long number;
		public long bytes;
		public bool retrieved;
		public string message;
		ArrayList attachments = new ArrayList();
		ArrayList attachmentNames = new ArrayList();

		public string Header(string label)
		{
			Regex re = new Regex(label + ": .*($|\r)");
			String result = re.Match(message).Value;
			result = result.Replace(label +": ","");
			return result;
		}

		public string From()
		{
			string result = "";
			try
			{
				result = Header("From");
				Regex re = new Regex("<.*>");
				if (re.IsMatch(result))
				{
					result = re.Match(result).Value;
					if (result.Length > 4) result = result.Substring(1,result.Length-2);
				}
				else result = result.Trim();
			}
			catch (Exception ex)
			{
				Utils.DebugTrace(Utils.Severity.Error, "", "Extracting From header From email " + ex.ToString());
				result = "";
			}
			return result;
		}


		public string To()
		{
			string result = "";
			try
			{
				result = Header("Delivered-To");
				Regex re = new Regex("<.*>");
				result = re.Match(result).Value;
				if (result.Length > 4) result = result.Substring(1,result.Length-2);
			}
			catch (Exception ex)
			{
				Utils.DebugTrace(Utils.Severity.Error, "", "Extracting From header To email " + ex.ToString());
				result = "";
			}
			return result;
		}


		public string Subject()
		{
			string result = "";
			try
			{
				result = Header("Subject");
			}
			catch (Exception ex)
			{
				Utils.DebugTrace(Utils.Severity.Error, "", "Extracting From subject from email " + ex.ToString());
				result = "";
			}
			return result;
		}


		public string MessageID()
		{
			string result = "";
			try
			{
				result = Header("Message-ID");
			}
			catch (Exception ex)
			{
				Utils.DebugTrace(Utils.Severity.Error, "", "Extracting From Message-ID from email " + ex.ToString());
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Extract the message portion written in plain text
		/// </summary>
		/// <returns>The plain text content of the message.  Returns an empty string if there is no plain text.</returns>
		public string PlainMessage()
		{
			Regex pmrx = new Regex("Content-Type: text/plain;.*", RegexOptions.Singleline);

			string fromString = pmrx.Match(message).Value;
			string[] fromLines = fromString.Split('\r');
			string toString = "";
			bool messageStart = false;

			int line = 0;
			foreach(string f in fromLines)
			{
				if (line == (fromLines.Length-1)) messageStart = false;

				if (f.IndexOf("------=") != -1) 
					break;
				if (messageStart) toString += f + '\r';
				if (f.Length == 1)		// only a CRT for this line?
				{
					messageStart = true;
				}

				line++;
			}

			return toString;
		}

		/// <summary>
		/// Extract the message portion written in plain text from a BASE64 encoded email
		/// </summary>
		/// <param name="fromString">String that has been decoded from BASE64 encoding</param>
		/// <returns>The plain text content of the message.  Returns an empty string if there is no plain text.</returns>
		public string PlainMessage(string fromString)
		{
			Regex pmrx = new Regex("Content-Type: text/plain;.*", RegexOptions.Singleline);

			fromString = pmrx.Match(fromString).Value;
			string[] fromLines = fromString.Split('\r');
			string toString = "";
			bool messageStart = false;

			int line = 0;
			foreach(string f in fromLines)
			{
				if (line == (fromLines.Length-1)) messageStart = false;

				if (f.IndexOf("------=") != -1) 
					break;
				if (messageStart) toString += f + '\r';
				if (f.Length == 1)		// only a CRT for this line?
				{
					messageStart = true;
				}

				line++;
			}

			return toString;
		}


		/// <summary>
		/// Extract the message portion written in HTML
		/// </summary>
		/// <returns>The HTML content of the message.  Returns an empty string if there is no HTML.</returns>
		public string HtmlMessage()
		{
			Regex pmrx = new Regex("Content-Type: text/html;.*", RegexOptions.Singleline);

			string fromString = pmrx.Match(message).Value;
			string[] fromLines = fromString.Split('\r');
			string toString = "";
			bool messageStart = false;

			int line = 0;
			foreach(string f in fromLines)
			{
				if (line <= 3) messageStart = false;
				else if (line == (fromLines.Length-1)) messageStart = false;
				else messageStart = true;

				if (f.IndexOf("------=") != -1) 
					break;
				if (messageStart) toString += f + '\r';

				line++;
			}

			return toString;
		}

		/// <summary>
		/// Tests the email message to determine if it contains an attachment
		/// </summary>
		public bool HasAttachment
		{
			get
			{
				Regex re = new Regex("Content-Type: multipart/mixed;[\\r\\n\\t ]+boundary=.*", RegexOptions.Singleline);
				return re.IsMatch(message);
			}
		}

		/// <summary>
		/// If an attachment is included in the email message, then the message
		/// portion is extracted and returned from this function
		/// </summary>
		/// <returns>The message portion associated with an email with one or more
		/// attachments</returns>
		public string AttachmentMessage()
		{

			Regex mrx = new Regex("Content-Type: multipart/mixed;[\t\r\n ][\t\r\n ]*boundary=[^$\r\n]*", RegexOptions.Singleline);

			string toString = "";

			if (mrx.IsMatch(message))
			{
				// The message is multipart/mixed contenting attachments
				string messageType = mrx.Match(message).Value;

				if (messageType == null || messageType == "")
				{
					mrx = new Regex("Content-Type: multipart/mixed;[\t\r\n ][\t\r\n ]*boundary=[^$\r\n]*", RegexOptions.Singleline);
					messageType = mrx.Match(message).Value;
				}

				string vstrBoundary =  Regex.Replace(messageType, "Content-Type: multipart/mixed;[\r\n\t ]*boundary=", "").Trim("\"\t\r\n".ToCharArray());				

				Regex vSplittor = new Regex("\\-\\-" + vstrBoundary);
				string[] parts = vSplittor.Split(message);

				// for every part decode the content of the the part
				for (int i = 1; i < parts.Length; i++) 
				{ 

					string vstrPart = parts[i];

					// for the particular part if the type of part is plain text decode the text portion
					Regex plainText = new Regex("Content-Type: text/plain[^$\r\n]*", RegexOptions.Singleline);
					if (plainText.IsMatch(vstrPart))
					{
						toString = PlainMessage(vstrPart);
					}
					else
					{
						// then decode it as a base64 text
						Regex base64Encode = new Regex("Content-Transfer-Encoding: base64[^$\r\n]*", RegexOptions.Singleline);
						if (base64Encode.IsMatch(vstrPart))
						{

							// split the part into the the headers section and the content section
							// this expression is driven by the testing I did in [outlook express, outlook] X [apple mail, eudora,
							// mozilla, exchange server,linux sendmail, yahoo, hotmail, gmail]
							// if there is any new systems or clients, then go confirm that the expression still works
							Regex bodySplittor = new Regex("\r\r|\n\n|\r\n\r\n|$$", RegexOptions.Singleline);
							string [] parts1 = bodySplittor.Split(vstrPart);

							string[] headerContent = Regex.Split(parts1[0].Trim(), "(\r\n|\r|\n|$)", RegexOptions.Singleline);

							// for each of the headers split the header portion into header name and
							// header value.  
							string vstrAttachmentName = null;
							foreach (string  vstrHeader in headerContent)
							{
								Regex attachmentName = new Regex(".*(name|filename)=");
								if (attachmentName.IsMatch(vstrHeader)) 
								{
									vstrAttachmentName = attachmentName.Replace(vstrHeader, "").Trim("\r\n\"".ToCharArray()).Trim();
									break;
								
								}
							}


							attachmentNames.Add(vstrAttachmentName);



							string vstrBase64="";
							string[] vstrBase64Content = Regex.Split(parts1[1].Trim(), "\r\n|\r|\n|$", RegexOptions.Singleline);
							foreach(string vstrBody in vstrBase64Content)
							{
								vstrBase64 += vstrBody;
							}

							attachments.Add(new MemoryStream(Convert.FromBase64String(vstrBase64)));

						}
					}

				}//Endfor

			}
			return toString;
		}

		/// <summary>
		/// If an attachment is included in the email message, then the message
		/// portion is extracted and returned from this function #2
		/// </summary>
		/// <returns>The message portion associated with an email with one or more
		/// attachments</returns>
		public string AttachmentMessage2()
		{

			Regex mrx = new Regex("Content-Type: multipart/mixed;[\r\n\t ]+boundary=.*", RegexOptions.Singleline);

			string toString = "";

			if (mrx.IsMatch(message))
			{
				// The message is multipart/mixed contenting attachments
				string messageType = mrx.Match(message).Value;

				if (messageType == null || messageType == "")
				{
					mrx = new Regex("Content-Type: multipart/mixed;[\r\n\t ]+boundary=.*", RegexOptions.Singleline);
					messageType = mrx.Match(message).Value;
				}


				string vstrBoundary = Regex.Replace(messageType, "Content-Type: multipart/mixed;[\r\n\t ]+boundary=", "").Split("\r\n".ToCharArray())[0].Trim("\"\r\n".ToCharArray());

				Regex vSplittor = new Regex("\\-\\-" + vstrBoundary);
				string[] parts = vSplittor.Split(message);

				// for every part decode the content of the the part
				for (int i = 1; i < parts.Length; i++) 
				{ 

					string vstrPart = parts[i];

					// for the particular part if the type of part is plain text decode the text portion
					Regex plainText = new Regex("Content-Type: text/plain[^$\r\n]*", RegexOptions.Singleline);
					if (plainText.IsMatch(vstrPart))
					{
						toString = PlainMessage(vstrPart);
					}
					else
					{
						// then decode it as a base64 text
						Regex base64Encode = new Regex("Content-Transfer-Encoding: base64[^$\r\n]*", RegexOptions.Singleline);
						if (base64Encode.IsMatch(vstrPart))
						{

							// split the part into the the headers section and the content section
							// this expression is driven by the testing I did in [outlook express, outlook] X [apple mail, eudora,
							// mozilla, exchange server,linux sendmail, yahoo, hotmail, gmail]
							// if there is any new systems or clients, then go confirm that the expression still works
							Regex bodySplittor = new Regex("\r\r|\n\n|\r\n\r\n|$$", RegexOptions.Singleline);
							string [] parts1 = bodySplittor.Split(vstrPart);

							string[] headerContent = Regex.Split(parts1[0].Trim(), "(\r\n|\r|\n|$)", RegexOptions.Singleline);

							// for each of the headers split the header portion into header name and
							// header value.  
							string vstrAttachmentName = null;
							foreach (string  vstrHeader in headerContent)
							{
								Regex attachmentName = new Regex(".*(name|filename)=");
								if (attachmentName.IsMatch(vstrHeader)) 
								{
									vstrAttachmentName = attachmentName.Replace(vstrHeader, "").Trim("\r\n\"".ToCharArray()).Trim();
									break;
								
								}
							}


							attachmentNames.Add(vstrAttachmentName);



							string vstrBase64="";
							string[] vstrBase64Content = Regex.Split(parts1[1].Trim(), "\r\n|\r|\n|$", RegexOptions.Singleline);
							foreach(string vstrBody in vstrBase64Content)
							{
								vstrBase64 += vstrBody;
							}

							attachments.Add(new MemoryStream(Convert.FromBase64String(vstrBase64)));

						}
					}

				}//Endfor

			}
			return toString;
		}



		/// <summary>
		/// Returns the attachments carried by the email.  Each element of the array returned
		/// contains a memory stream holding the decoded attachment data
		/// </summary>
		public MemoryStream[] Attachments
		{
			get
			{
				MemoryStream[] attachArray = new MemoryStream[attachments.Count];
				for (int i = 0; i < attachArray.Length; i++) attachArray[i] = attachments[i] as MemoryStream;
				return attachArray;
			}

		}


		/// <summary>
		/// Returns the values in the attachmentNames array as a standard String[]
		/// </summary>
		public string[] AttachmentNames
		{
			get
			{
				string[] nameArray = new string[attachmentNames.Count];
				for(int i=0; i<nameArray.Length; i++) nameArray[i] = attachmentNames[i] as string;
				return nameArray;
			}
		}


		public static void Main(string[] args)
		{
			StreamReader sr = new StreamReader(args[0], System.Text.Encoding.ASCII);

			string vstrEmail = sr.ReadToEnd();
			sr.Close();
			Pop3Message vEmail = new Pop3Message();
			vEmail.message = vstrEmail;
			vEmail.AttachmentMessage();

			if (vEmail.Attachments != null)
				Console.WriteLine("Has attachment");

			FileStream fs = new FileStream(vEmail.AttachmentNames[0], FileMode.CreateNew, FileAccess.Write);
			fs.Write(vEmail.Attachments[0].ToArray(), 0, vEmail.Attachments[0].ToArray().Length);
			fs.Flush();
			fs.Close();



		}
	}



}

namespace solsania.components
{
	/// <summary>
	/// Classes used to encapsulate RazorDesk Agents
	/// General Information relating to RazorDesk Agents
    /// 
    /// An agent is top level object in the hiearchy of agents, clients and sites
	/// </summary>
	public class Agent
	{
        /// <summary>
        /// This class holds the values of a particular system parameter
        /// </summary>
        public class SystemParameter
        {
            public int AgentId = 0;   // For multi agent installations
            public int SiteId = 0;
            public int ClientId = 0;
            public string Name = "";
            public string Value = "";
            public string Units = "";

            public SystemParameter()
            {
                
            }

            public SystemParameter(string _name, string _value, int _agentId, int _clientId, int _siteId, string _units)
            {
                AgentId = _agentId;
                Name = _name.ToUpper();
                Value = _value;
                SiteId = _siteId;
                ClientId = _clientId;
                Units = _units;
            }

            public SystemParameter(string _name, string _value, int _clientId, int _siteId, string _units)
            {
                AgentId = 0;
                Name = _name.ToUpper();
                Value = _value;
                SiteId = _siteId;
                ClientId = _clientId;
                Units = _units;
            }

            public bool AllAgents
            {
                get { return (AgentId == 0); }
            }


            public bool AllClients
            {
                get { return (ClientId == 0); }
            }


            public bool AllSites
            {
                get { return (SiteId == 0); }
            }
        }


        /// <summary>
        /// A hashtable holding the system parameters
        /// </summary>
        private static Hashtable systemParameters = null;

        private static readonly object systemParametersLock = new object();


        /// <summary>
        /// Reset the internal system parameters to force a reloading from the 
        /// database.
        /// Called after a successful update of parameters
        /// </summary>
        public void ResetSystemParameters()
        {
            systemParameters = null;
        }


        // --------------------------------------------------------------
        // S Y S T   E M   P A R A M E T E R   R E L A T E D   F U N C T I O N S
        // --------------------------------------------------------------


        // -------------- L O A D   S Y S T E M   P A R A M E T E R S ---


        /// Get system parameters that match a generic system parameter name
        /// LIKE 'SP_%'.
        /// Iterate through the records, placing each one in a hashtable
        /// 

        public static void LoadSystemParameters()
        {
            try
            {
                int size = 0;
                lock (systemParametersLock)
                if (systemParameters == null)
                {

                    // Published before the fill: the connection's own settings are read
                    // through GetSystemParameter on this thread while it loads. Other threads
                    // wait for the lock.
                    systemParameters = new Hashtable();

                    UserDatabase tmpDb = new UserDatabase();
                    tmpDb.OpenDatabase();

                    IDbTransaction atrans = tmpDb.BeginTransaction();
                    IDataReader reader = tmpDb.GetSystemParameters("SP_");


                    while (reader.Read())
                    {
                        string _paramName = reader["PARAMETER_NAME"] as string;
                        string _paramVal = reader["PARAMETER_VALUE"] as string;
                        string _agentId = reader["AGENT_ID"] as string;
                        string _clientId = reader["CLIENT_ID"] as string;
                        string _siteId = reader["SITE_ID"] as string;
                        size++;

                        Utils.WriteLogFile("Razordesk General", "Loaded System Parameter " + _paramName + " " + _paramVal);


                        // The system parameter collection is a hashtable
                        // indexed by parameter name

                        SystemParameter sp = new SystemParameter(
                            _paramName,
                            _paramVal,
                            Utils.ToInt(_agentId),
                            Utils.ToInt(_clientId),
                            Utils.ToInt(_siteId),
                            "");
                        systemParameters.Add(_paramName, sp);
                    }//End While

                    atrans.Commit();
                    tmpDb.CloseDatabase();
                }
                if (size > 0)
                {
                    Utils.WriteLogFile("Razordesk General", "Added " + size + " System parameters from the database");
                }
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "LoadSystemParameters ERROR - " + e.Message);
                // Loaded again by the next lookup
                systemParameters = null;
            }


        }//End LoadSystemParameters




        // -------------- G E T   S Y S T E M   P A R A M E T E R ---

        /// <summary>
        /// Retrieves a particular SystemParameter class
        /// </summary>
        /// <param name="param">System parameter name.  Case insensitive</param>
        /// <returns></returns>
        public static SystemParameter GetSystemParameter(string param)
        {
            SystemParameter sysParam = null;			// The returned value


            lock (systemParametersLock)
            {
            // if the system parameters have not been loaded before
            // then load them in now

            if (systemParameters == null)
            {
                LoadSystemParameters();
            }


            //
            // Try to get the named system parameter.
            // If there is no parameter with that name return null
            try
            {
                if (systemParameters.Contains("SP_" + param.ToUpper()))
                {
                    sysParam = systemParameters["SP_" + param.ToUpper()] as SystemParameter;
                }
                else
                {
                    sysParam = null;
                }
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "GetSystemParameter ERROR - " + e.Message);

                sysParam = null;
            }
            }
            return (sysParam);
        }//End GetSystemParameter





        // -------------- S E T   S Y S T E M   P A R A M E T E R S ---
        //


        public static void SetSystemParameter(Agent.SystemParameter p)
        {
        }


        /// <summary>
        /// System Parameters set from within the application software
        /// It is simpler to go directly to the database than via initialise
        /// System parameters unless the loaded parameter list is invalidated
        /// 
        /// This set of overloaded methods will updata the cache and the 
        /// database in one operation
        /// If the required parameter does not exist, it will create it
        /// 
        /// </summary>
        /// <param name="Name">System Parameter Name, case insensitive</param>
        /// <param name="Value">System Parameter Value, case insensitive</param>
        public static void SetSystemParameter(string Name, string Value)
        {
            try
            {
                Agent.SystemParameter sp = GetSystemParameter(Name);

                if (sp == null)
                {
                    sp = new Agent.SystemParameter(Name, Value, 0, 0, 0, "");
                    lock (systemParametersLock) systemParameters.Add("SP_" + Name.ToUpper(), sp);
                }

                if (sp != null)
                {
                    sp.Value = Value;


                    // We have the record in the cache, now save it in the database
                    // and log the change

                    using (UserDatabase tmpDb = new UserDatabase())
                    {
                        tmpDb.OpenDatabase();

                        CalsaVia.Interfaces.IStoredProcedureBuilder pb = tmpDb.UpdateSystemParameter(
                                                Utils.CurrentLogin,
                                                sp.AgentId,
                                                sp.ClientId,
                                                sp.SiteId, 
                                                "SP_" + Name,
                                                Value
                                                );
                        int noofrows = tmpDb.ExecuteStoredProcedure(pb);
                        tmpDb.CloseDatabase();

                        if (noofrows != 0)
                        {
                            throw (new Exception("Error " + noofrows + " returned by database with new parameter"));
                        }
                        else
                        {
                            Utils.DebugTrace(
                                    4,
                                    "Razordesk General",
                                    "System Parameter " + Name + " set to " + Value +
                                    " by " + Utils.CurrentLogin.UserName +
                                    " at IP Address" + Utils.CurrentLogin.IpAddress
                                    );
                        }
                    }
                }
                else
                {
                    throw (new Exception("Unable to find parameter " + Name));
                }
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "", "Problem saving parameter " + Name + " value " + Value + " " + e.Message);
                throw (new Exception("Problem saving parameter " + Name + " value " + Value + " " + e.Message));
            }
        }//End SetSystemParameter



        /// <summary>
        /// Set all system parameters back to their factory defaults
        /// By this it is meant to reset the paths of the installation back to the default behaviour
        /// and turn off controversial features
        /// </summary>
        public static void ResetFactoryDefaults()
        {
            SetSystemParameter("SITEDOMAINNAME", "http://localhost");
            SetSystemParameter("SITESUBFOLDER", "razordesk");
            SetSystemParameter("CONFIGFOLDER", "solsania.xml");
            SetSystemParameter("CALSAVIA_LICENSE", "calsavia.generic");
            SetSystemParameter("DEFAULTTABLEROWWIDTH", "408");
            SetSystemParameter("ATTACHMENTDIR", @"c:\razordesk\attachments");
            SetSystemParameter("STANDARDEMAILNOTIFICATIONS", "TRUE");
            SetSystemParameter("ENABLENOTIFICATIONSUBSYSTEM", "TRUE");
            SetSystemParameter("INTERVALEMAILNOTIFICATIONS", "1");        // In minutes
            SetSystemParameter("CONTRACTNOTIFICATIONS", "FALSE");
            SetSystemParameter("SERVERTIMEZONE", "0");
            SetSystemParameter("TTLISTSHOWAUXFILTER", "FALSE");
            SetSystemParameter("ENABLELOGS", "TRUE");
            SetSystemParameter("EVENTLOGPATH", @"c:\razordesk\logs");
            SetSystemParameter("ENABLEEMAILSUBSYSTEM", "FALSE");
            SetSystemParameter("DEFAULTTICKETCLASS", "REQUEST");    // New tickets added from Operator User Interface
            SetSystemParameter("DEFAULTTICKETTYPE", "REQUEST");
            SetSystemParameter("ENABLETEECHART", "FALSE");
            SetSystemParameter("CHANGESTATUSONNOTES", "FALSE");
            SetSystemParameter("DISABLEEMBEDDEDERRORS", "FALSE");
            SetSystemParameter("DEFAULTROWTYPE", "TYPE_A");
            SetSystemParameter("BTCHARTMODE", "Flash2DBarChart");
            SetSystemParameter("DEFAULTLANGUAGE", "en");
            SetSystemParameter("ANON_EMAIL_RAISEDBY_DEF", "");
        }//End ResetFactoryDefaults



		/// <summary>
        /// Static function used to get any customer defined parameter value
        /// The order of checking is:-
		///	1 if the relevant Session variable has been set, use this value
		///	2 if the relevant Post form variable has been set,use this value, and set the session variable
		///	3 if the relevant query variable has been set, use this value and set the session variable
		///	4 if the "AppSettings" value has been set, use this.
		///	5  if none of 1-4 conditions are satisfied use the default value that has been provided
        /// </summary>
        /// <param name="param">The name of the parameter which needs retrieving</param>
        /// <param name="defaultVal">The default value to be used in the event of the parameter not being found</param>
        /// <returns>The value to be used for the parameter</returns>
        
		private static string GetAgentParameter(string param, string defaultVal)
        {
            // Retrieves a particular SystemParameter class.
            // 1.   If it is in the session, then use this.
            // 2.   If it is in the form collection, then use this.
            // 3.   If in the as.aspx?value=123 querystring the use this.
            // 4.   Otherwise use the configuration object
            // 5.	If that fails, use a default value

            try
            {

                // Lets look in the session first

                if (HttpContext.Current.Session[param] != null)
                {
                    string val = (string)HttpContext.Current.Session[param].ToString();
                    if (val != "") return val;
                }

                // Lets have a look in the form elements POST method.
                // If its there then store it in the session
                if (HttpContext.Current.Request.Form[param] != null)
                {
                    string val = (string)HttpContext.Current.Request.Form[param].ToString();
                    if (val != "")
                    {
                        HttpContext.Current.Session[param] = val;
                        return val;
                    }
                }

                // Lets have a look in the querystring elements.
                // and if its there then store it in the session
                if ((HttpContext.Current.Request.QueryString[param] != null)
                    && (HttpContext.Current.Request.QueryString[param] != ""))
                {
                    string val = (string)HttpContext.Current.Request.QueryString[param].ToString();
                    if (val != "")
                    {
                        HttpContext.Current.Session[param] = val;
                        return val;
                    }
                }


                // Check the configuration file

                if (ConfigurationManager.AppSettings[param] != null)
                {
                    string val = ConfigurationManager.AppSettings[param].ToString();
                    if (val != "") return val;
                }

				return defaultVal;

            }
            catch
            {
				return defaultVal;
            }
        }//End GetAgentParameter

        /// <summary>
        /// Reads the agent id from the session, form, query string and config file
        /// </summary>
        /// <returns>Agent Id as an integer</returns>
        public static int EstablishAgentId()
        {
			try
			{
				if (Utils.FeatureEnabled(Utils.Feature.MultiAgents, false))
				{
					string agentIdString = GetAgentParameter("AgentId", "100");

				// Sanity check the value before returning
				// If it doesnt exist or isnt a number, then make sure default is used
					if ((agentIdString == null) || (!Utils.IsNumeric(agentIdString))) agentIdString = "100";
					return Convert.ToInt32(agentIdString);
				}
				else
				{
					return 100;
				}
			}
			catch
			{	
				return 100;
			}
            
        }


        /// <summary>
        /// A static property that returns the name of the agent
        /// </summary>
        public static string Name
        {
            get
            {
                string name = GetAgentParameter("AgentName", "Razordesk");
                return name;
            }
        }

        /// <summary>
        /// A static property that returns the description of the given agent
        /// </summary>
        public static string Description
        {
            get
            {
                string description = GetAgentParameter("AgentDescription", "RazorDesk Helpdesk");
                return description;
            }
        }


        /// <summary>
        /// A static property that returns the path of the agent's logo
        /// </summary>
        public static string Logo
        {
            get
            {
                try
                {
                    string agentLogo = HttpContext.Current.Session["AgentLogo"].ToString();
		            return (agentLogo == null || agentLogo == "" ? Utils.RelativeSitePath + "/custom/razordesk_logo.gif" : (
						agentLogo.ToLower().StartsWith("http")?agentLogo:
						Utils.RelativeSitePath + "/custom/" + agentLogo
						));
                }
                catch
                {
                    return Utils.RelativeSitePath + "/custom/razordesk_logo.gif";
                }
            }

            set
			{
				// a visitor's logo, from the form or query string, stays in their own session
                HttpContext.Current.Session["AgentLogo"] = value;
			}
        }



        /// <summary>
        /// Accesses the customer database and updates the session agent object.
        /// </summary>
        public static void AgentInit()
        {
			if (System.Web.HttpContext.Current.Session["AgentObject"] == null)
			{
				UserDatabase userDb = new UserDatabase();
				userDb.OpenDatabase();
				
				Agent agentDetails = userDb.AgentDetails(Agent.EstablishAgentId());
				userDb.CloseDatabase();
				System.Web.HttpContext.Current.Session["AgentObject"] = agentDetails;

				// Set up the Logo parameter - this will check the config file
				string agentLogo = "";

				// First priority - use the logo already defined in the
				// session variables
				object currentLogo = System.Web.HttpContext.Current.Session["AgentLogo"];
				if(currentLogo != null && currentLogo.ToString() != "") agentLogo = currentLogo.ToString();

				// Second priority - use the default logo defined in
				// the configuration files and/or query strings
				if (agentLogo == "") agentLogo = GetAgentParameter("AgentLogo", "razordesk_logo.gif");

				// And update the formal property to set up the HTTP Context
				Agent.Logo = agentLogo;
			}
        }//End AgentInit



		public static string SendNewAgentConfirmation(int AgentId, string Name, string Email, string UserName, string Password)
		{
			SendEmail s = new SendEmail("101", "en" , Email);
			s.Arg1 = Name;
			s.AgentId = AgentId.ToString();
			s.Arg3 = UserName;
			s.Arg4 = Password;
			s.Domain = Utils.sParameter("SiteDomainName");
			string result = s.SendMessage();
			return result;
		}

		public static string SendNewAgentConfirmation2(int AgentId, string Name, string ExtraText, string Email, string UserName, string Password)
		{
			SendEmail s = new SendEmail("NewRented", "en" , Email);
			s.Arg1 = Name;
			s.AgentId = AgentId.ToString();
			s.Arg3 = UserName;
			s.Arg4 = Password;
			s.Arg5 = ExtraText;
			s.Domain = Utils.sParameter("SiteDomainName");
			string result = s.SendMessage();
			return result;
		}

	}	// End Class 1 - Agent

}	// End Namespace

namespace solsania.components
{
	using System.ComponentModel;
	using System.Web.UI;
	
	/// <summary>
	/// A class to handle user validation globally based on regular expression criteria
	/// </summary>

	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:BtValidator runat=server></{0}:BtValidator>")
	]
	public class BtValidator : System.Web.UI.WebControls.WebControl
	{
		private PageCommon PageContext;

		private string _messageCode = "";

		public BtValidator(string _message)
		{
			MessageCode = _message;
		}

		[
		Bindable(true),
		DefaultValue(""),
		Category("Appearance"),
		]
		public string MessageCode
		{
			get 
			{ 
				return _messageCode; 
			}
			set		
			{ 
				_messageCode = LanguageLoader.Translate(value.ToLower());
			}
		}


		public bool HasMessage { get { return (MessageCode != "");}}

		

		public void DoRender(HtmlTextWriter output, PageCommon p)
		{
			// Very important - as notes are delivered through the javascript for an HTML DIV, these scripts must be loaded into the
			// main page.  So have to keep a reference to the inherited Page Context Object

			PageContext = p;
			RenderControl(output);
		}



		public void RenderControl(HtmlTextWriter output)
		{
			if (MessageCode != "")
			{
				output.Write("<img alt=\"" + MessageCode + "\" src=\"" + PageContext.SkinPath + "/redCross.gif" + "\">");
			}
		}



	}
}
