/*
 * Emails are built from templates read out of StandardEmails.xml in the config folder, then filled
 * in and sent over SMTP. SendEmail.Load parses the file into a static hashtable of
 * StandardEmailItem objects keyed "type.language". Each SendEmail instance picks a template in its
 * constructor, falling back to English. SendMessage then replaces bracketed tokens in the subject
 * and body and sends the result. StandardEmailLoader wraps specific message types, and
 * Notifications.SendNow turns waiting ticket rows into Notification objects that pick a channel.
 * Load must have filled the table before any SendEmail is constructed: the constructor reloads
 * only when the file has changed since the type was first used.
 */
using System;
using System.IO;
using System.Data ;
using System.Web.Mail;
using System.Xml;
using System.Collections;
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Holds one template from the XML file: subject, text and footer for one email type and
	/// language, plus the sender address and name copied from the root element.
	/// </summary>
	public class StandardEmailItem
	{
		uint _agentId = 100;
		string _fromAddress = "";
		string _replyTo = "";
		string _fromName = "";
		string _emailType = "0";
		string _language = "en";
		string _subject = "";
		string _text = "";
		string _footer = "";

		// constructor
		public StandardEmailItem(string _type, string _lang)
		{
			// Load creates items through this overload, so every loaded item has agent id 100.
			EmailType = _type;
			Language = _lang;
			AgentId = 100;
		}

		// constructor
		public StandardEmailItem(uint _agentId, string _type, string _lang)
		{
			EmailType = _type;
			Language = _lang;
			AgentId = _agentId;
		}

		// Properties
		public uint AgentId
		{
			get
			{
				return _agentId;
			}
			set
			{
				_agentId = value;
			}
		}

		// from employee
		public string FromAddress
		{
			get
			{
				return _fromAddress;
			}
			set
			{
				_fromAddress = value;
			}
		}

		// reply to
		public string ReplyTo
		{
			get
			{
				return _replyTo;
			}
			set
			{
				_replyTo = value;
			}
		}

		// from employee
		public string FromName
		{
			get
			{
				return _fromName;
			}
			set
			{
				_fromName = value;
			}
		}


		// Email Type
		public string EmailType
		{
			get
			{
				return _emailType;
			}
			set
			{
				_emailType = value;
			}
		}
		// Language
		public string Language
		{
			get
			{
				return _language;
			}
			set
			{
				_language = value;
			}
		}

		// Subject
		public string Subject
		{
			get
			{
				return _subject;
			}
			set
			{
				_subject = value;
			}
		}

		// Text
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
			}
		}

		// Footer
		public string Footer
		{
			get
			{
				return _footer;
			}
			set
			{
				_footer = value;
			}
		}



	}

	public class SendEmail
	{
		/// <summary>
		/// Shared by every instance and replaced as a whole by Load; the constructor reads it but
		/// never changes it.
		/// </summary>
		private static Hashtable emailList=null;
		/// <summary>
		/// Starts at the time the type is first used, so a file last written before that time
		/// triggers no reload here.
		/// </summary>
		static DateTime FileLastUploaded = DateTime.Now;
		// variables
		StandardEmailItem _emailItem;
		string _alternativeFromAddress;

		// args
		string _arg1,_arg2,_arg3,_arg4,_arg5,_arg6,_arg7,_arg8,_arg9,_arg10,_arg11;
		string _url,_domain,_sitepath,_agentId,_supportEmail,_supportPhone,_supportMessage,_agentName,_agentDescription;

		private static string XmlFilePath
		{
			get
			{
				// Utils.ConfigPath supplies the folder; the file name is fixed.
				return Utils.ConfigPath+"/StandardEmails.xml";
			}
		}

		// constructors
		public SendEmail()
		{
		}

		/// <summary>
		/// Picks the template for EmailType and lang and stores the recipient; any failure is
		/// rethrown with the prefix "Unable to create email item".
		/// </summary>
		public SendEmail(string EmailType,string lang,string emailAddress)
		{
			try
			{
				// The time is updated only after a reload, so a file changed again afterwards is
				// picked up on the next construction.
				if(File.GetLastWriteTime(SendEmail.XmlFilePath)>SendEmail.FileLastUploaded)
				{
					SendEmail.Load();
					SendEmail.FileLastUploaded = DateTime.Now;
				}
				EmailAddress = emailAddress;
				EmailEmailType = EmailType;
				_emailItem = null;
				ReplyTo = "";
				// An empty table means Load failed or found no Email entries with a Message child,
				// because Load swallows its own errors.
				if(emailList==null || emailList.Count==0)
					throw new Exception("Email configuration failure");

				// Keys are lower-cased on both sides, so type "NewUser" with lang "FR" looks up
				// "newuser.fr", and on a miss "newuser.en".
				_emailItem = (StandardEmailItem) emailList[EmailType.ToLower()+"."+lang.ToLower()];
				if(_emailItem==null && lang.ToLower()!="en")
					_emailItem = (StandardEmailItem) emailList[EmailType.ToLower()+".en"];

				if(_emailItem==null)
					throw new Exception("Cannot find email item "+EmailType);
			}
			catch(Exception exr)
			{
				// The inner exception is not kept; only its message text travels on.
				throw new Exception("Unable to create email item "+exr.Message);
			}
		}

		string _emailAddress="";
		string _emailEmailType="";
		string _language="en";
		string _replyTo="";
		string _bccAddress="";
		string _smtpServer="";
		string _smtpUsername="";
		string _smtpPassword="";
		string _accountNo="";

		// properties
		public string SmtpServer
		{
			get
			{
				return _smtpServer;
			}
			set
			{
				_smtpServer = value;
			}
		}

		// properties
		public string SmtpUsername
		{
			get
			{
				return _smtpUsername;
			}
			set
			{
				_smtpUsername = value;
			}
		}

		// properties
		public string SmtpPassword
		{
			get
			{
				return _smtpPassword;
			}
			set
			{
				_smtpPassword = value;
			}
		}



		public string EmailAddress
		{
			get
			{
				return _emailAddress;
			}
			set
			{
				_emailAddress = value;
			}
		}
		
		public string EmailEmailType
		{
			get
			{
				return _emailEmailType;
			}
			set
			{
				_emailEmailType = value;
			}
		}
		
		/// <summary>
		/// Overrides the template's sender when not null or empty; SendMessage checks this first.
		/// </summary>
		public string FromAddress
		{
			get
			{
				return _alternativeFromAddress;
			}
			set
			{
				_alternativeFromAddress = value;
			}
		}
		
		public string ReplyTo
		{
			get
			{
				return _replyTo;
			}
			set
			{
				_replyTo = value;
			}
		}

		public string BCC
		{
			get
			{
				return _bccAddress;
			}
			set
			{
				_bccAddress = value;
			}
		}

		
		public string Language
		{
			get
			{
				return _language;
			}
			set
			{
				_language = value;
			}
		}

		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		public string Domain
		{
			get
			{
				return _domain;
			}
			set
			{
				_domain = value;
			}
		}

		public string SitePath
		{
			get
			{
				return _sitepath;
			}
			set
			{
				_sitepath = value;
			}
		}

		public string AgentName
		{
			get
			{
				return _agentName;
			}
			set
			{
				_agentName = value;
			}
		}
		public string AgentDescription
		{
			get
			{
				return _agentDescription;
			}
			set
			{
				_agentDescription = value;
			}
		}
		public string AgentId
		{
			get
			{
				return _agentId;
			}
			set
			{
				_agentId = value;
			}
		}
		public string SupportEmail
		{
			get
			{
				return _supportEmail;
			}
			set
			{
				_supportEmail = value;
			}
		}
		public string SupportPhone
		{
			get
			{
				return _supportPhone;
			}
			set
			{
				_supportPhone = value;
			}
		}
		public string SupportMessage
		{
			get
			{
				return _supportMessage;
			}
			set
			{
				_supportMessage = value;
			}
		}
		public string Arg1
		{
			get
			{
				return _arg1;
			}
			set
			{
				_arg1 = value;
			}
		}
		public string Arg2
		{
			get
			{
				return _arg2;
			}
			set
			{
				_arg2 = value;
			}
		}
		public string Arg3
		{
			get
			{
				return _arg3;
			}
			set
			{
				_arg3 = value;
			}
		}
		public string Arg4
		{
			get
			{
				return _arg4;
			}
			set
			{
				_arg4 = value;
			}
		}
		public string Arg5
		{
			get
			{
				return _arg5;
			}
			set
			{
				_arg5 = value;
			}
		}
		public string Arg6
		{
			get
			{
				return _arg6;
			}
			set
			{
				_arg6 = value;
			}
		}
		public string Arg7
		{
			get
			{
				return _arg7;
			}
			set
			{
				_arg7 = value;
			}
		}
		public string Arg8
		{
			get
			{
				return _arg8;
			}
			set
			{
				_arg8 = value;
			}
		}
		public string Arg9
		{
			get
			{
				return _arg9;
			}
			set
			{
				_arg9 = value;
			}
		}
		public string Arg10
		{
			get
			{
				return _arg10;
			}
			set
			{
				_arg10 = value;
			}
		}
		public string Arg11
		{
			get
			{
				return _arg11;
			}
			set
			{
				_arg11 = value;
			}
		}

		public string AccNo
		{
			get
			{
				return _accountNo;
			}
			set
			{
				_accountNo = value;
			}
		}

		/// <summary>
		/// Null when no instance template was chosen, which only happens through the parameterless
		/// constructor.
		/// </summary>
		protected StandardEmailItem EmailItem
		{
			get
			{
				return _emailItem;
			}
		}

		/// <summary>
		/// Null values are skipped, so their tokens stay in the text as written. Replacements run
		/// in this order, so a value containing a later token is replaced too: Arg1 "see [URL]"
		/// with Url "x" gives "see x". "[ARG1]" does not match inside "[ARG10]" because the closing
		/// bracket is part of the token.
		/// </summary>
		public virtual string ProcessBody(string _b)
		{
			if(Arg1!=null)
				_b = _b.Replace("[ARG1]",Arg1);
			if(Arg2!=null)
				_b = _b.Replace("[ARG2]",Arg2);
			if(Arg3!=null)
				_b = _b.Replace("[ARG3]",Arg3);
			if(Arg4!=null)
				_b = _b.Replace("[ARG4]",Arg4);
			if(Arg5!=null)
				_b = _b.Replace("[ARG5]",Arg5);
			if(Arg6!=null)
				_b = _b.Replace("[ARG6]",Arg6);
			if(Arg7!=null)
				_b = _b.Replace("[ARG7]",Arg7);
			if(Arg8!=null)
				_b = _b.Replace("[ARG8]",Arg8);
			if(Arg9!=null)
				_b = _b.Replace("[ARG9]",Arg9);
			if(Arg10!=null)
				_b = _b.Replace("[ARG10]",Arg10);
			if(Arg11!=null)
				_b = _b.Replace("[ARG11]",Arg11);
			if(Url!=null)
				_b = _b.Replace("[URL]",Url);
			if(Domain!=null)
				_b = _b.Replace("[DOMAIN]",Domain);
			if(SitePath!=null)
				_b = _b.Replace("[SITEPATH]",SitePath);
			if(AgentId!=null)
				_b = _b.Replace("[AGENTID]",AgentId);
			if(SupportEmail!=null)
				_b = _b.Replace("[SUPPORTEMAIL]",SupportEmail);
			if(SupportPhone!=null)
				_b = _b.Replace("[SUPPORTPHONE]",SupportPhone);
			if(SupportMessage!=null)
				_b = _b.Replace("[SUPPORTMESSAGE]",SupportMessage);
			if(AgentName!=null)
				_b = _b.Replace("[AGENTNAME]",AgentName);
			if(AgentDescription!=null)
				_b = _b.Replace("[AGENTDESC]",AgentDescription);
			return _b; 
		}

		/// <summary>
		/// Hook that subclasses can override to set the Arg properties; it runs just before the
		/// body is processed.
		/// </summary>
		public virtual void ProcessArgs()
		{

		}

		/// <summary>
		/// Returns the filled body without sending, or an empty string when no template was chosen.
		/// </summary>
		public string SampleMessage()
		{
			if(EmailItem==null)
				return "";

			string _localBody = (string) EmailItem.Text.Clone();
			ProcessArgs();
			_localBody = ProcessBody(_localBody);

			return _localBody;
		}


		// events
		public string SendMessage()
		{
			// skip if not defined
			if(EmailItem==null)
				return "NOTSENT";

			// Returns "NOTSENT" when there is no template or the recipient is too short, "ERROR"
			// when preparing the message throws, and otherwise the filled body, even when the SMTP
			// send itself fails.
			MailMessage _msg = new MailMessage();
						
			try 
			{
				// Credentials go into the message's CDO configuration fields only when a user name
				// is set.
				if(SmtpUsername!="")
				{
					_msg.Fields["http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"]=1;
					_msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendusername"]=SmtpUsername;
					_msg.Fields["http://schemas.microsoft.com/cdo/configuration/sendpassword"]=SmtpPassword;	
				}
    
				string _localBody = (string) EmailItem.Text.Clone();
				ProcessArgs();
				_localBody = ProcessBody(_localBody);

				string _localSubject = (string) EmailItem.Subject.Clone();
				// The subject uses the same token values as the body, because ProcessArgs has
				// already run.
				_localSubject = ProcessBody(_localSubject);

				// Sender order: this instance's FromAddress, then the template's FromAddress, then
				// a support address built from the site domain.
				if(FromAddress!=null && FromAddress!="")
					_msg.From = FromAddress;
				else
				{
					if(EmailItem.FromAddress != "")
					{
						_msg.From = EmailItem.FromAddress;
					}
					else
					{
						_msg.From = "support@" + Utils.DomainName.Replace("http://","").Replace("https://","").Replace("/","");
					}
				}

				// A non-empty useEMailAddress parameter sends every message to that one address
				// instead of the recipient.
				if(Utils.sParameter("useEMailAddress")!="")
				{
					_msg.To = Utils.sParameter("useEMailAddress");
				}
				else
				{
					_msg.To = EmailAddress;
				}

				_msg.Subject = _localSubject;
				_msg.Body = _localBody;

				// SmtpMail.SmtpServer is static, so this setting applies to every later send in
				// the process until it is set again.
				if(SmtpServer!="")
				{
					SmtpMail.SmtpServer = SmtpServer;
				}
				else
				{
					SmtpMail.SmtpServer = Utils.sParameter("smtpserver");
				}
			
				// The bccCopyTo parameter is the fallback only when BCC is empty; any non-null
				// value from it is used.
				if(BCC=="")
				{
					string _bcc = Utils.sParameter("bccCopyTo");
					if(_bcc!=null)
					{
						_msg.Bcc = _bcc;
					}
				}
				else
				{
					_msg.Bcc = BCC;
				}

				// Addresses under six characters are not sent and are not logged.
				if(_msg.To == "" || _msg.To.Length<6)
					return "NOTSENT";

				try
				{
					// Send failures are logged but not rethrown, so the caller still gets the body
					// back.
					SmtpMail.Send(_msg);
					Utils.DebugTrace(Utils.Severity.Trace, "Outgoing Messages", 
						"OK,,AgentId=" + this.AgentId + 
						",AgentName=" + this.AgentName + 
						",Language=" + EmailItem.Language + 
						",FromAddress=" + _msg.From + 
						",EmailAddress=" + _msg.To + 
						",ReplyTo=" + EmailItem.ReplyTo + 
						",EmailType=" + EmailItem.EmailType + 
						",Subject=" + EmailItem.Subject + 
						",SmtpServer=" + SmtpMail.SmtpServer + 
						",ok,ok"
					);
				}
				catch(Exception excep)
				{
					// The log records the template's unfilled subject, not the subject that was
					// sent.
					Utils.DebugTrace(Utils.Severity.Trace, "Outgoing Messages", 
						"ERR,,AgentId=" + this.AgentId + 
						",AgentName=" + this.AgentName + 
						",Language=" + EmailItem.Language + 
						",FromAddress=" + _msg.From + 
						",EmailAddress=" + _msg.To + 
						",ReplyTo=" + EmailItem.ReplyTo + 
						",EmailType=" + EmailItem.EmailType + 
						",Subject=" + EmailItem.Subject + 
						",SmtpServer=" + SmtpMail.SmtpServer + 
						",Message=" + excep.Message +
						",InnerException=" + excep.InnerException
					);
				}

				// free object
				_msg = null;

				return _localBody;
			}
			catch (Exception)
			{
				// free object
				_msg = null;
				// Also reached when _msg.To is null, because its length check throws inside this
				// block.
				return "ERROR";
			}
		}

		/// <summary>
		/// Rebuilds the template table from the XML file and swallows every error.
		/// </summary>
		public static void Load()
		{
			try
			{
				XmlDocument _d = new XmlDocument();
				// The old table is replaced before parsing, so a parse failure leaves an empty or
				// partial table in place.
				emailList = new Hashtable();

				string _agentFromAddress = "";
				string _agentFromName = "";

				_d.Load(XmlFilePath);

				XmlNodeList _typeNodes;
				XmlElement _rootElement = _d.DocumentElement;

				_agentFromAddress = _rootElement.GetAttribute("FromAddress");
				_agentFromName = _rootElement.GetAttribute("FromName");
				_typeNodes = _rootElement.SelectNodes("Email");

				// Only the first Message child of each Email element is read; Email elements
				// without one are skipped.
				foreach(XmlNode _email in _typeNodes)
				{
					string _type = ((XmlElement) _email).GetAttribute("TypeCode");
					string _typeName = ((XmlElement) _email).GetAttribute("TypeName");

					XmlNode _messageNode = _email.SelectSingleNode("Message");

					if(_messageNode!=null)
					{
						// work out arguments
						string _language	= ((XmlElement) _messageNode).GetAttribute("Language");
						string _subject		= ((XmlElement) _messageNode).GetAttribute("Subject");
						string _text		= ((XmlElement) _messageNode).GetAttribute("Text");
						string _footer		= ((XmlElement) _messageNode).GetAttribute("Footer");

						StandardEmailItem _item = new StandardEmailItem(_type,_language);
						_item.FromAddress = _agentFromAddress;
						_item.FromName = _agentFromName;
						_item.Text = _text;
						_item.Subject = _subject;
						_item.Footer = _footer;

						// A later entry with the same type and language replaces an earlier one.
						string _key = (_type.ToLower()+"."+_language.ToLower());

						// replace item
						emailList[_key] = _item;
					}
				}
			}
			catch(Exception)
			{
				// ugly. no choice at this point.
			}			
		}
	}

	/// <summary>
	/// Simple wrapper for standard email sents based on the StandardEmails.xml file
	/// </summary>
	public class StandardEmailLoader
	{
		/// <summary>
		/// Loads templates on construction, which meets the constructor's need for a filled table.
		/// </summary>
		public StandardEmailLoader()
		{
			Utils.DebugTrace(Utils.Severity.Debug, "StandardEmailLoader() >>>>");
			Load();
			Utils.DebugTrace(Utils.Severity.Debug, "StandardEmailLoader() <<<<");
		}

		public void Load()
		{
			SendEmail.Load();
		}

		/// <summary>
		/// Has no catch, so a missing template throws to the caller; Arg3 to Arg5 carry user name,
		/// password and name.
		/// </summary>
		public static string SendNewUserConfirmation(int AgentId, string Name,string Email,string UserName,string Password)
		{
			SendEmail _s = new SendEmail("NEWUSER","en",Email);
			_s.AgentId = AgentId.ToString();

			_s.Arg3 = UserName;
			_s.Arg4 = Password;
			_s.Arg5 = Name;
			_s.Domain = Utils.sParameter("SiteDomainName");
			_s.SitePath = Utils.RelativeSitePath;
			_s.AgentName = Utils.sSession("AgentName");
			_s.AgentDescription = Utils.sSession("AgentDescription");
			_s.SupportEmail = Utils.sSession("SupportEmail");
			_s.SupportPhone = Utils.sSession("SupportPhone");
			_s.SupportMessage = Utils.sSession("SupportMessage");

			string r = _s.SendMessage();
			return r;
		}

		/// <summary>
		/// Errors are logged with user details and an empty string is returned; unlike the other
		/// helpers, Domain comes from Utils.DomainName.
		/// </summary>
		public static string SendNewUserVerification(int AgentId, int PersonId, string Name,string Email,string UserName,string Password)
		{
			string result="";

			try
			{
				SendEmail _s = new SendEmail("VERIFYUSER","en",Email);
				_s.AgentId = AgentId.ToString();
				_s.Arg3 = UserName;
				_s.Arg4 = Password;
				_s.Arg5 = Name;
				_s.Arg6 = PersonId.ToString();
				_s.Domain = Utils.DomainName;
				_s.SitePath = Utils.RelativeSitePath;
				_s.AgentName = Utils.sSession("AgentName");
				_s.AgentDescription = Utils.sSession("AgentDescription");
				_s.SupportEmail = Utils.sSession("SupportEmail");
				_s.SupportPhone = Utils.sSession("SupportPhone");
				_s.SupportMessage = Utils.sSession("SupportMessage");
				result= _s.SendMessage();
			}
			catch(Exception excp)
			{
				Utils.DebugTrace(Utils.Severity.Critical,"New User Registrations","Error sending verification " + excp.Message + " " + PersonId + " " + Name + " " + Email + " " + UserName);
			}
			return result;
		}

		/// <summary>
		/// Ticket id, subject and text go into Arg4 to Arg6; errors are logged and an empty string
		/// is returned.
		/// </summary>
		public static string SendEmailTTSuccess(int AgentId, string TicketId, string Email, string Subject, string Text)
		{
			string result="";
			try
			{

				SendEmail _s = new SendEmail("EMAILTTOK","en",Email);
				if(_s==null)
					throw new Exception("Email type EMAILTTOK not found");

				_s.AgentId = AgentId.ToString();
				_s.Arg3 = Email;
				_s.Arg4 = TicketId;
				_s.Arg5 = Subject;
				_s.Arg6 = Text;
				_s.Domain = Utils.sParameter("SiteDomainName");
				_s.SitePath = Utils.RelativeSitePath;
				_s.AgentName = Utils.sSession("AgentName");
				_s.AgentDescription = Utils.sSession("AgentDescription");
				_s.SupportEmail = Utils.sSession("SupportEmail");
				_s.SupportPhone = Utils.sSession("SupportPhone");
				_s.SupportMessage = Utils.sSession("SupportMessage");

				result= _s.SendMessage();
			}
			catch(Exception excp)
			{
				Utils.DebugTrace(Utils.Severity.Critical,"Email Subsystem","Error sending SendEmailTTSuccess " + excp.Message + " " + Email);
			}
			return result;
		}

		/// <summary>
		/// Same slots as SendEmailTTSuccess with Arg4 set to empty, so its token is removed from
		/// the text.
		/// </summary>
		public static string SendEmailTTFail(int AgentId, string Email, string Subject, string Text)
		{
			string result="";
			try
			{

				SendEmail _s = new SendEmail("EMAILTTFAIL","en",Email);
				if(_s==null)
					throw new Exception("Email type EMAILTTOK not found");

				_s.AgentId = AgentId.ToString();
				_s.Arg3 = Email;
				_s.Arg4 = "";
				_s.Arg5 = Subject;
				_s.Arg6 = Text;
				_s.Domain = Utils.sParameter("SiteDomainName");
				_s.SitePath = Utils.RelativeSitePath;
				_s.AgentName = Utils.sSession("AgentName");
				_s.AgentDescription = Utils.sSession("AgentDescription");
				_s.SupportEmail = Utils.sSession("SupportEmail");
				_s.SupportPhone = Utils.sSession("SupportPhone");
				_s.SupportMessage = Utils.sSession("SupportMessage");


				result= _s.SendMessage();
			}
			catch(Exception excp)
			{
				Utils.DebugTrace(Utils.Severity.Critical,"Email Subsystem","Error sending SendEmailTTFail " + excp.Message + " " + Email);
			}
			return result;
		}

	}

	/// <summary>
	/// Holds one waiting notification row and sends it on the channel named by its DESTINATION
	/// column.
	/// </summary>
	public class Notification
	{
		string AgentId;
		string AgentName;
		string AgentDescription;
		string SupportEmail;
		string SupportPhone;
		string SupportMessage;
		string SmtpServer;

		string CallId;
		string Abstract;
		string Message;
		string ReasonCode;
		string Status;		
		string Email;
		string SMSNumber;
		string Salutation;
		string AssignedTo;
		string RaisedBy;
		string Severity;
		string JobStatus;
		string Destination;
		string Organisation;
		string Site;
		string BCCNotifications;
		string SmtpUsername="";
		string SmtpPassword="";

		/// <summary>
		/// Columns are read in order; a missing column stops reading there and leaves the remaining
		/// fields null, with the exception swallowed.
		/// </summary>
		public Notification(DataRowView x)
		{
			try
			{
				AgentId = x.Row["AGENT_ID"].ToString();
				AgentName = x.Row["AGENT_NAME"].ToString();
				AgentDescription = x.Row["AGENT_DESCRIPTION"].ToString();
				Site = x.Row["SITE"].ToString();
				CallId = x.Row["CALL_ID"].ToString();
				Abstract = x.Row["ABSTRACT"].ToString();
				Message = x.Row["MESSAGE"].ToString();
				ReasonCode = x.Row["REASON_CODE"].ToString();
				Status = x.Row["STATUS"].ToString();
				Email = x.Row["EMAIL"].ToString();
				SMSNumber = x.Row["SMS_NUMBER"].ToString();
				Salutation = x.Row["SALUTATION"].ToString();
				AssignedTo = x.Row["ASSIGNED_TO_NAME"].ToString();
				RaisedBy = AssignedTo = x.Row["ASSIGNED_TO_NAME"].ToString();
				Severity = x.Row["SEVERITY"].ToString();
				JobStatus = x.Row["JOB_STATE"].ToString();
				Destination = x.Row["DESTINATION"].ToString();
				Organisation = x.Row["ORGANISATION"].ToString();
				Site = x.Row["SITE"].ToString();
				SupportEmail = x.Row["SUPPORT_EMAIL"].ToString();
				SupportPhone = x.Row["SUPPORT_PHONE"].ToString();
				SupportMessage = x.Row["SUPPORT_MESSAGE"].ToString();
				SmtpServer = x.Row["SMTP_SERVER"].ToString();
				BCCNotifications = x.Row["BCC_NOTIFICATIONS"].ToString();
				// The credential columns have their own try, so rows without them keep the empty
				// defaults.
				try
				{
					SmtpUsername = x.Row["SMTP_USERNAME"].ToString();
					SmtpPassword = x.Row["SMTP_PASSWORD"].ToString();
				}
				catch{}

			}
			catch(Exception){}
		}

		public void Send()
		{
			// A null Destination throws here, and the exception reaches the caller.
			switch(Destination.ToUpper())
			{
				case "EMAIL" :
					SendEmail();
					break;
				case "SMS":
					SendSms();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The SMS branch does nothing, so SMS rows produce no message.
		/// </summary>
		private void SendSms()
		{
		}

		private void SendEmail()
		{
			try
			{
                // The row's REASON_CODE is the template type, and the language is always "en".
                // Arg8 is never set, so "[ARG8]" stays in the text.
                SendEmail _s = new SendEmail(ReasonCode,"en",Email);

				_s.Arg1 = CallId.ToString();
				_s.Arg2 = Message;
				_s.Arg3 = Abstract.Trim();
				_s.Arg4 = RaisedBy;
				_s.Arg5 = Salutation;
				_s.Arg6 = JobStatus;
				_s.Arg7 = Severity;
				_s.Arg9 = AgentName;
				_s.Arg10 = Organisation;
				_s.Arg11 = Site;
				_s.Url = Utils.FullSitePath;
				_s.Domain = Utils.DomainName;
				_s.AgentId = AgentId;
				_s.SupportEmail = SupportEmail;
				_s.SupportPhone = SupportPhone;
				_s.SupportMessage = SupportMessage;
				_s.AgentName = AgentName;
				_s.BCC = BCCNotifications;


				// defaults

				if(_s.SupportEmail == "")
				{
					// Empty values fall back to site-wide parameters before the message is built.
					_s.SupportEmail = Utils.sParameter("DefaultSupportEmail");
				}
				if(_s.SupportPhone == "")
				{
					_s.SupportPhone = Utils.sParameter("DefaultSupportPhone");
				}
				if(_s.SupportMessage == "")
				{
					_s.SupportMessage = Utils.sParameter("DefaultSupportMessage");
				}
				if(_s.AgentName == "")
				{
					_s.AgentName = Utils.sParameter("AgentName");
				}
			

				// The support address becomes the sender, ahead of the template's own address.
				if(_s.SupportEmail!="")
				{
					_s.FromAddress = _s.SupportEmail;
				}

				// Empty SMTP values here make SendMessage use the smtpserver parameter and skip
				// authentication.
				_s.SmtpServer = SmtpServer;
				_s.SmtpPassword = SmtpPassword;
				_s.SmtpUsername = SmtpUsername;

				
				_s.SendMessage();
			}
			catch(Exception)
			{
			}
		}
	}

	/// <summary>
	/// Polls the ticket database for waiting notifications and sends each one.
	/// </summary>
	public class Notifications
	{
		/// <summary>
		/// Read once when the type is first used, so a change needs a restart; any value other than
		/// "false" in any case enables sending.
		/// </summary>
		static string StandardEmailNotifications = Utils.sParameter("StandardEmailNotifications","False").ToUpper();

		public static void SendNow()
		{
			if(StandardEmailNotifications=="FALSE")
				return;

			
			// read them
			// send them
			try
			{
				// Any exception ends the whole loop, so later rows are not sent on that call;
				// CloseDatabase is then skipped, but using still disposes the database.
				using(TicketDatabase _x = new TicketDatabase())
				{
					_x.OpenDatabase();

					DataView _list = _x.NotificationsWaiting();
					foreach(DataRowView _i in _list)			
					{
						Notification _n = new Notification(_i);
						_n.Send();
					}
					_x.CloseDatabase();
				}
			}
			catch(Exception)
			{}
		}
	}
}
