/*
 * Wires the web application's lifecycle events to site start-up and session bookkeeping.
 * Application_Start loads the system parameters first. It then constructs the tab, GUI, language,
 * standard-email and template loaders. Next it starts the notification and inbound email
 * singletons when their switches allow, and last it runs GeneralChecks, whose exceptions stop
 * start-up. Session_Start gives each new session an anonymous "NOLOGIN" login for tab loading and
 * raises a static counter that Session_End lowers again. Application_Error only writes trace lines
 * for unhandled exceptions, and the other request hooks are empty.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Data.OleDb;
using System.IO;
using galraria.rma;
using solsania.components;



namespace galraria.rma 
{
  public class Global : System.Web.HttpApplication
	{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

#region singletons

    /// <summary>
    /// Held in static fields so the subsystems started once in Application_Start stay referenced
    /// for the life of the application domain. Every HttpApplication instance shares them.
    /// </summary>
    static private galraria.rma.SolsaNiaClasses.NotificationSingleton notificationSingleton;
    static solsania.components.EmailSubsystem.EmailSingleton    emailSingleton;
#endregion singletons

#region ELEMENT Login stuff
    /// <summary>
    /// Static and shared by every application instance. It rises once per Session_Start and falls
    /// once per Session_End, so it follows live sessions, anonymous ones included.
    /// </summary>
    static int LoginCount = 0;   //Total number of users logged into this razordesk instance

#endregion ELEMENT Login stuff

    public Global()
		{
			InitializeComponent();
		}

    private void Application_Error(Object sender, EventArgs e) 
    {

      // GetBaseException walks InnerException down to the innermost exception, so wrappers added
      // by the page pipeline do not hide the real cause in the log.
      Exception ex=Context.Error.GetBaseException();

      Utils.DebugTrace( Utils.Severity.Critical, "Errors", "Unhandled exception MESSAGE:" + ex.Message);
      Utils.DebugTrace( Utils.Severity.Critical, "Errors", "Unhandled exception SOURCE:" + ex.Source);
      // Only the names of the form fields are logged, not their values, while the whole query
      // string is logged.
      Utils.DebugTrace( Utils.Severity.Critical, "Errors", "Unhandled exception FORM KEYS:" + string.Join(",", Request.Form.AllKeys));
      Utils.DebugTrace( Utils.Severity.Critical, "Errors", "Unhandled exception QUERY:" + Request.QueryString.ToString());
      Utils.DebugTrace( Utils.Severity.Critical, "Errors", "Unhandled exception TARGETSITE:" + ex.TargetSite);
      Utils.DebugTrace( Utils.Severity.Critical, "Errors", "Unhandled exception STACK:" + ex.StackTrace);
    }

    protected void Application_Start(Object sender, EventArgs e) 
    {

      //Load all the site configurations 
      //because this and the other singletons are static, 
      //they will operate globally. But this instance is needed to kick them off....
      Agent.LoadSystemParameters();
      // The loader objects are discarded at once; as the comment above says, constructing them is
      // what starts their static state. They run after LoadSystemParameters, and before any of the
      // parameter checks below.
      new TabLoader();      
      new GuiLoader();
      new LanguageLoader();
			new StandardEmailLoader();
			new TemplateLoader();


      Utils.DebugTrace( Utils.Severity.Debug, "Application_Start() starting email schedulers [a]" );

#region  Notification Subsystem
      // The switch is compared after upper-casing, so "true", "True" and "TRUE" all start the
      // notification singleton. Any other value, including an empty one, leaves it unset.
      if(Utils.sParameter("enableNotificationSubsystem").ToUpper() == "TRUE")
        {
          Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General","Notification subsystem Started");
	        notificationSingleton = new SolsaNiaClasses.NotificationSingleton();
        }
#endregion Notification Subsystem


      Utils.DebugTrace( Utils.Severity.Debug, "Application_Start() starting email schedulers [b]" );


#region  Email Subsystem
      if(Utils.sParameter("enableEmailSubsystem").ToUpper() == "TRUE")
        {
          // Both the site parameter and the database licence flag must hold. With the parameter on
          // but no licence, only a trace line is written and the field stays unset.
          if( CalsaVia.Common.CalsaViaDatabase.InboundEmailEnabled == true )
          {
            Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General","Inbound Email subsystem Started");
	          emailSingleton = new solsania.components.EmailSubsystem.EmailSingleton();
          }
          else
          {
            Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General","Inbound Email subsystem not Started, no licence detected.");
          }
        }
#endregion Email Subsystem

      Utils.DebugTrace( Utils.Severity.Debug, "Application_Start() Website Started");
      
#region GeneralChecks
      // Runs last. A missing config folder, or a log or attachment folder that cannot be created,
      // therefore throws only after the subsystems above have started, and the exception fails
      // application start.
      GeneralChecks();
#endregion
      Utils.DebugTrace(Utils.Severity.Trace, "Application_Start() Application Start <<<<");
      }

    protected void Session_Start(Object sender, EventArgs e) 
    {

      Utils.DebugTrace(Utils.Severity.Debug, "Session_Start() >>>>");

      // A placeholder login with zero ids, empty strings and the "NOLOGIN" access level, so
      // TabLoader can build the tabs for a visitor who has not logged in yet.
      LoggedInDetails ld = new LoggedInDetails
        (
        0
        ,0
        ,0
        ,""    
        ,"" 
        ,"NOLOGIN"
        ,true 
        );

      TabLoader.LoadTabSession(ld); 

      LoginCount++;
      Utils.DebugTrace(Utils.Severity.Trace, 
        "Session_Start() <<<< LoginCount=" 
        + LoginCount + " uid=" + ld.PersonId.ToString());
    }

    protected void Application_BeginRequest(Object sender, EventArgs e) 
        {
        }

    protected void Application_EndRequest(object sender, EventArgs e)
	{
	}

    protected void Application_AuthenticateRequest(Object sender, EventArgs e) 
    {
    }

    protected void Session_End(Object sender, EventArgs e) 
    {

      Utils.DebugTrace(Utils.Severity.Debug, "Session_End() >>>>");
      LoginCount--;
      // Clamped at zero, so more Session_End calls than Session_Start calls leave the count at 0
      // rather than negative.
      if(LoginCount<0)LoginCount=0;
      // The as cast gives null when the key is absent or not a string. Only a numeric value is
      // converted and written to the trace.
      string uid = Session["session_uid"] as string;
      if( Utils.IsNumeric( uid) )
      {
        int intUid = Convert.ToInt32(uid);
        Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General","Session Ended for uid " + intUid + " LoginCount=" + LoginCount);
      }

      Utils.DebugTrace(Utils.Severity.Debug, "Session_End() <<<<");
    }

    protected void Application_End(object sender, EventArgs e) 
    {
      Utils.DebugTrace(Utils.Severity.Debug, "Application_End() >>>><<<<");
    }

    /// <summary>
    /// Checks the folders the site needs at start-up; a parameter left empty skips its check.
    /// </summary>
    private void GeneralChecks()
    {

#region EventLogPath
      string logFolder = Utils.sParameter("EventLogPath");

      try
      {
        // An empty EventLogPath means no log folder is configured, so nothing is checked or
        // created.
        if(logFolder != "")
        {
          if(!System.IO.Directory.Exists(logFolder))
          {
            System.IO.Directory.CreateDirectory(logFolder);
            Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General", "Created Log Folder [EventLogPath] at " + logFolder);
          }
        }
      }
      catch
      {
        // The underlying exception is dropped and replaced by one that names only the folder.
        throw new System.Exception("Unable to create the folder " + logFolder);
      }
#endregion EventLogPath

#region ConfigPath
      string configFolder = Utils.ConfigPath;
      
      // Unlike the log and attachment folders, the config folder is only checked, never created,
      // and a missing one is fatal.
      if(configFolder != "")
        if(!System.IO.Directory.Exists(configFolder))
        {
          Utils.DebugTrace(Utils.Severity.Trace, "Unable to find Config Folder " + configFolder);
          throw new System.Exception("Unable to find the config folder " + configFolder + ". The site cannot start without a config folder. Check the ConfigFile and ConfigPath settings in the web.config file.");
      }
#endregion configPath

#region Attachment folder
      string attachmentFolder = Utils.sParameter("AttachmentDir");
      try
      {
        if(attachmentFolder != "")
          if(!System.IO.Directory.Exists(attachmentFolder))
          {
            System.IO.Directory.CreateDirectory(attachmentFolder);
            Utils.DebugTrace(Utils.Severity.Trace, "Created Attachment Directory [AttachmentDir] at " + attachmentFolder);
          }
      }
      catch
      {
        Utils.DebugTrace(Utils.Severity.Trace, "GeneralChecks() ERROR Unable to create the attachent folder " + attachmentFolder);
        // As with the log folder, the cause is replaced by a message naming the folder, which also
        // goes to the trace first.
        throw new System.Exception("Unable to create the attachent folder " + attachmentFolder);
      }
#endregion Attachment folder

      Utils.DebugTrace(Utils.Severity.Trace, "GeneralChecks() <<<<");

    }

    #region Web Form Designer generated code
    /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
