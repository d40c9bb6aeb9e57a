using System;
using System.Net.Sockets;
using System.Threading;

using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;

using System.Data.SqlClient;
using galraria.rma;


namespace solsania.components.EmailSubsystem
{
	/// <summary>
	/// Summary description for Singleton.
	/// </summary>
	public class EmailSingleton : MarshalByRefObject, IDisposable
	{
		#region Thread Operation

		/// <summary>
		/// This nested class is persisted information for the register
		/// wait callback mechanism.
		/// </summary>
		public class ThreadInfo
		{
			/// <summary>
			/// Default constructor.
			/// </summary>
			public ThreadInfo()
			{
			}

			public RegisteredWaitHandle Handle;

			public string   OtherInfo = "default";
			public bool		runningEnabled = true;
		};

		static ThreadInfo	emailThread;
		static bool			alive = true;

		static bool IsAlive
		{
			get
			{
				bool res;

				lock(typeof(EmailSingleton))
				{
					res = alive;
				}

				return res;
			}
			set
			{
				lock(typeof(EmailSingleton))
				{
					alive = value;
				}
			}
		}
		#endregion

		/// <summary>
		/// Controls the remoting lifetime of the object. If this method were not
		/// overridden, the lifetime of the object would be determined by the default
		/// value in the config file, or, if there is no default value, 5 minutes.
		/// If a null is passed back then the object will live forever.
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			// Returning null designates an infinite non-expiring lease.
			// We must therefore ensure that RemotingServices.Disconnect() is called when
			// it's no longer needed otherwise there will be a memory leak.
            return null;
		}

		#region Constructors and Destructors
		/// <summary>
		/// static constructor
		/// </summary>
		static EmailSingleton()
		{
		    // run this once on startup
			try
			{
			    emailThread = new ThreadInfo();
			    emailThread.OtherInfo = "Email schedular thread";
                IsAlive = false;
				emailThread.runningEnabled = true;
			}
            catch
			{
                IsAlive = false;
			}

		}

		/// <summary>
		/// Constructor
		/// </summary>
		public EmailSingleton()
		{
			// INITIALISE THE STATIC MEMBERS AND THREAD
			try
			{
			    AutoResetEvent autoEvent = new AutoResetEvent(false);
			    lock(typeof(EmailSingleton))
			    {
				    int		iTemp = 2;
				    string	sTemp = Utils.sParameter("intervalEmailNotifications");
				    // A missing or non-numeric setting keeps the default of two minutes.
				    if(Utils.IsNumeric(sTemp))
				    {
					    iTemp = Convert.ToInt32(sTemp);
				    }
				    Utils.DebugTrace(Utils.Severity.Trace, "Razordesk General", "Email System thread initialised - interval = " + iTemp);
				    emailThread.Handle = ThreadPool.RegisterWaitForSingleObject(
						    autoEvent, 
						    new WaitOrTimerCallback( NotificationThread ), 
						    emailThread, 
						    (iTemp * 60000), false );
			    }
			    // Signalling the event makes the callback fire once straight away instead of
			    // waiting for the first full interval.
			    autoEvent.Set();
			}
			catch(Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Critical, "Email Subsystem", "EmailSingleton() Error " + e.Message);
			}
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~EmailSingleton()
		{
			// Finalizer calls Dispose
			Dispose();
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			// Monitor locks are re-entrant, so IsAlive can take the same type lock while it is
			// held here.
			lock(typeof(EmailSingleton))
			{
				if(emailThread.Handle != null)
				{
					emailThread.Handle.Unregister(null);
				}
				IsAlive = false;
			}
		}
		#endregion

		/// <summary>Actual callback Function that calls ProcessEmails</summary>
		public static void NotificationThread( object state, bool timedOut )
		{
			try
			{
				// Retrieval is handed to another pool thread so the registered wait thread is not
				// held up by a slow mailbox.
				ThreadPool.QueueUserWorkItem(new WaitCallback(RunTheEmailSchedular));
			}
			catch(Exception e)
			{
                Utils.DebugTrace(Utils.Severity.Critical, "Email Subsystem", "NotificationThread - Error " + e.Message);
			}
		}

		static void RunTheEmailSchedular(Object stateInfo)
		{
			// IsAlive means a mail run is in progress, so a tick that arrives during a run is
			// skipped rather than queued.
			if(IsAlive)
			{
			    // An instance of this thread is already running. 
				return;
			}

			try
			{
				// When runningEnabled is false, every tick returns without reading the mailbox.
				if(!emailThread.runningEnabled)
				{
				    // System is not responding - Don't bother
					lock(emailThread)
					{
						Monitor.Pulse(emailThread);
					}

					return;
				}

				lock(emailThread)
				{
					IsAlive = true;

					try
					{
						galraria.rma.Pop3.GetMessages();
					}
					catch(Exception e)
					{
						// Retrieval errors are caught here so the flag below is always cleared;
						// otherwise the outer catch would swallow the error with IsAlive still
						// true, and every later tick would return early.
						Utils.DebugTrace(Utils.Severity.Error, "", "RunTheEmailSchedular Pop3.GetMessages " + e.Message);
					}
                    IsAlive = false;
					Monitor.Pulse(emailThread);
				}
			}
			catch
			{}
		}
	}
}
