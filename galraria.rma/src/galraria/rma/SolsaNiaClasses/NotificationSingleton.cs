/*
 * A timer-driven notification scheduler: creating an instance registers a thread-pool wait that
 * fires once at once and then every configured number of minutes. Each firing queues
 * RunTheNotificationSchedular, which polls for state changes and then sends notifications. All
 * instances share the static notificationThread record, which holds the wait handle and the
 * running flag, and the IsAlive flag, which marks a run in progress so overlapping runs return
 * early. Dispose unregisters the wait.
 */
using System.Threading;

namespace galraria.rma.SolsaNiaClasses
{
    public class NotificationSingleton
        : System.MarshalByRefObject, System.IDisposable 
    {
        /// <summary>
        /// Runs before any instance constructor, so notificationThread exists when the constructor
        /// stores the wait handle in it; any exception here is swallowed.
        /// </summary>
        static NotificationSingleton()
        {
            try
            {
                notificationThread = new ThreadInfo();
                notificationThread.OtherInfo = "Notification schedular thread";
                IsAlive = false;
                notificationThread.runningEnabled=true;
            }
            catch{}
        }
        public NotificationSingleton()
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            // Falls back to 2 minutes unless the parameter is numeric; for example "5" gives
            // 5*60000 = 300000 ms between timeouts.
            int intervalEmailNotifications=2; string intervalStr="";      
            lock(typeof(NotificationSingleton))
            {
                intervalEmailNotifications=2;
                intervalStr=Utils.sParameter("intervalEmailNotifications");
                if(Utils.IsNumeric(intervalStr))
                    intervalEmailNotifications=System.Convert.ToInt32(intervalStr);
                //register a wait call back for the thread
                notificationThread.Handle=ThreadPool.RegisterWaitForSingleObject(
                    autoEvent, 
                    //the method that needs to be running in thread
                    new WaitOrTimerCallback(NotificationThread), notificationThread, 
                    //multiplies a minute by the admin defined number of minutes 
                    intervalEmailNotifications*60000, false);
            }
            // Signalling the event makes the registered callback run immediately, with timedOut
            // false, instead of after the first interval; because executeOnlyOnce is false, later
            // timeouts keep firing it.
            autoEvent.Set();
        }
        ~NotificationSingleton()
        {
            Dispose();
        }

        /// <summary>
        /// A null lease means the remoted object never expires.
        /// </summary>
        public override object InitializeLifetimeService()
        { return null; }

        public void Dispose()
        {
            lock(typeof(NotificationSingleton))
            {
                //unregister the thread running and release its resources
                if(notificationThread.Handle!=null)
                    notificationThread.Handle.Unregister(null);
                // Clearing the flag after unregistering means a later run is not turned away by
                // the IsAlive check.
                NotificationSingleton.IsAlive=false;
            }
        }

        //the method which will be running at the configured interval in a thread
        public static void NotificationThread
            (object state, 
            bool timedOut)
        {
            // Hands the real work to another pool thread so the wait callback returns at once.
            ThreadPool.QueueUserWorkItem (new WaitCallback (RunTheNotificationSchedular));
            return ;
        }

        public class ThreadInfo
        {
            public RegisteredWaitHandle Handle; //this is needed to unregister the thread
            public string OtherInfo = "default";
            //flag that allows the scheduler to run
            public bool runningEnabled=true;
        }

        private static NotificationSingleton.ThreadInfo notificationThread;
        /// <summary>
        /// Starts true, but the static constructor sets it to false before any run.
        /// </summary>
        private static bool alive=true;
        //Threadsafe get and set for the state
        private static bool IsAlive
        {
            get
            {
                lock(typeof(NotificationSingleton))
                {return alive;}
            }
            set
            {
                lock(typeof(NotificationSingleton))
                {alive = value;}
            }
        }
        //the mail scheduler method
        private static void RunTheNotificationSchedular(
            object stateInfo)
        { 
            //Please do not delete this line
            if(NotificationSingleton.IsAlive)   return;
            // When disabled, wakes any thread waiting on notificationThread and returns without
            // polling or sending.
            if(notificationThread.runningEnabled==false)
            {
                Monitor.Enter(notificationThread);
                Monitor.Pulse(notificationThread);
                Monitor.Exit(notificationThread);
                return;
            }
            // The monitor is held for the whole run, and IsAlive set to true makes any overlapping
            // callback return at the check above.
            Monitor.Enter(notificationThread);

            NotificationSingleton.IsAlive=true;
            try
            {
                // Each step has its own try, so a failure in polling is logged as critical and
                // sending still runs.
                solsania.components.PollForStateChanges.PollNow();
            }
            catch(System.Exception errPoll){
                Utils.DebugTrace(Utils.Severity.Critical,"Notification Queue" ,
                    "Error in PollForStateChanges.PollNow() "+errPoll.Message);
            }
            try
            {
                solsania.components.Notifications.SendNow();
            }
            catch(System.Exception errNotify){
                Utils.DebugTrace(Utils.Severity.Critical,"Notification Queue",
                    "Error in Notifications.SendNow() "+errNotify.Message);
            }
            // Cleared before the pulse and release, so the next timed run can proceed.
            NotificationSingleton.IsAlive=false;
            Monitor.Pulse(notificationThread);
            Monitor.Exit(notificationThread);
        }
    }
}
