/*
 * Counts concurrent logins against license limits read from CalsaViaDatabase. Each session is a
 * LoginLease kept in one static table keyed by user name and IP address joined with a hyphen.
 * RegisterOrUpdateLogin either refreshes an existing lease's last-access time or, if
 * LeasesAvailable reports room, creates a lease whose constructor adds itself to the table. Idle
 * leases are removed only when the table is full, using the current HTTP session timeout as the
 * idle limit, and ReleaseLease removes one lease by its key.
 */
using System;
using System.Data.SqlClient;
using galraria.rma;
using System.Collections;
using CalsaVia.Common;

namespace solsania.components
{
    public class LoginLease
    {
        public int _agentId;
        public int _userid;
        public string _name;
        public string _username;
        public string _authority;
        public string _ipaddress;

        /// <summary>
        /// Both fields are set to the creation time. Only lastAccessed is later refreshed, by
        /// RegisterOrUpdateLogin, and it drives the idle checks.
        /// </summary>
        public DateTime sessionStarted;
        public DateTime lastAccessed;

        // Static
        private static Hashtable activeUsers;

        // accessors

        public int AgentId
        {
            get { return _agentId; }
            set { _agentId = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        public int UserId
        {
            get { return _userid; }
            set { _userid = value; }
        }

        public string Authority
        {
            get { return _authority; }
            set { _authority = value; }
        }

        public string IPAddress
        {
            get { return _ipaddress; }
            set { _ipaddress = value; }
        }

        /// <summary>
        /// Gives only the time of day in the current culture's short time format, with no date.
        /// </summary>
        public string DateLastAccessed
        {
            get { return lastAccessed.ToShortTimeString(); }
        }

        public string DateStarted
        {
            get { return sessionStarted.ToShortTimeString(); }
        }

        /// <summary>
        /// True when the idle minutes exceed the current HTTP session's Timeout, which is in
        /// minutes; this needs an HttpContext with a session. Example: with a timeout of 20, a last
        /// access 21 minutes ago gives true, while exactly 20 gives false, even though ReleaseOld
        /// removes a lease at exactly 20.
        /// </summary>
        public bool TimeExceeded
        {
            get
            {
                int timeout = System.Web.HttpContext.Current.Session.Timeout;
                TimeSpan e = DateTime.Now - lastAccessed;
                return (e.TotalMinutes > timeout);
            }
        }

        public string TimeIdle
        {
            get
            {
                TimeSpan e = DateTime.Now - lastAccessed;
                return Utils.ShowCompactElapsedTime(e);
            }
        }

        /// <summary>
        /// Read again on every access, so the license figures follow whatever CalsaViaDatabase
        /// reports at that moment.
        /// </summary>
        public static int MaxLogins
        {
            get
            {
                return CalsaViaDatabase.MaxLogins;
            }
        }

        public static int ReserveLogins
        {
            get
            {
                return CalsaViaDatabase.ReserveLogins;
            }
        }

        public static int MaxSupport
        {
            get
            {
                return CalsaViaDatabase.MaxSupport;
            }
        }

        public static int MaxEndUser
        {
            get
            {
                return CalsaViaDatabase.MaxEndUser;
            }
        }

        public static string MaxPermittedLogins
        {
            get { return MaxLogins.ToString(); }
        }

        public static string MaxPermittedReserveLogins
        {
            get { return ReserveLogins.ToString(); }
        }

        /// <summary>
        /// Exposes the live table itself, not a copy, and it is null until the first registration.
        /// </summary>
        public static Hashtable ActiveUsers
        {
            get { return activeUsers; }
        }

        public static bool TrialLicense
        {
            get { return CalsaViaDatabase.TrialLicense; }
        }

        public static bool TrialValid
        {
            get { return CalsaViaDatabase.TrialValid; }
        }

        public static int TimeLeftOnTrial
        {
            get { return CalsaViaDatabase.TimeLeftOnTrial; }
        }

        public static bool RemoteAccess
        {
            get { return CalsaViaDatabase.RemoteAccess; }
        }

        //Static Functions

        /*
         * Keep track of live sessions for counting against user license
         */

        public static bool RegisterOrUpdateLogin(int a, string n, string u, string ip, string auth, int uid)
        {
            bool success = true;
            try
            {
                // The table is created lazily on first registration. IsActive and the constructor
                // index into it without a null check, so they rely on this step having run.
                if (activeUsers == null)
                    activeUsers = new Hashtable();

                // An existing user-and-IP pair only gets a fresh last-access time. No lease count
                // is checked, so a known session is never refused here.
                if (IsActive(u, ip))
                {
                    LoginLease l = (LoginLease)activeUsers[u + "-" + ip];
                    l.lastAccessed = DateTime.Now;
                }
                else
                {
                    // A new pair needs a free lease. The constructor stores itself in activeUsers,
                    // so its result is not kept. Any exception is traced and reported as false.
                    if (LeasesAvailable(a, u, auth) > 0)
                    {
                        new LoginLease(a, n, u, ip, auth, uid);
                    }
                    else
                    {
                        success = false; // No license available
                    }
                }
            }
            catch (Exception e)
            {
                Utils.DebugTrace(Utils.Severity.Critical, "Razordesk General", "LoginLease.RegisterOrUpdateLogin Error " + e.Message);
                success = false;
            }
            return success;
        }

        // Object Functions

        public LoginLease()
        {
        }

        // Create new record representing new session
        public LoginLease(int a, string n, string u, string ip, string auth, int uid)
        {
            sessionStarted = DateTime.Now;
            lastAccessed = DateTime.Now;

            _agentId = a;
            _ipaddress = ip;
            _name = n;
            _username = u;
            _authority = auth;
            _userid = uid;

            // Assigning through the indexer replaces any lease already stored for the same user
            // and IP.
            activeUsers[_username + "-" + ip] = this;
        }

        /// <summary>
        /// Throws if called before the table exists.
        /// </summary>
        public static bool IsActive(string u, string ip)
        {
            return activeUsers.ContainsKey(u + "-" + ip);
        }

        /// <summary>
        /// Returns how many new logins fit. Below the limit it is the free count: MaxLogins 5,
        /// ReserveLogins 1 and 4 leases give 2. At or above the limit it first drops idle leases,
        /// then returns 1 only when no remaining lease has SYSADM authority in any letter case, and
        /// 0 otherwise, without recounting the space that was freed. Errors are rethrown as a plain
        /// Exception carrying the message.
        /// </summary>
        public static int LeasesAvailable(int a, string u, string auth)
        {
            int avail = 0;
            try
            {
                if (activeUsers == null)
                {
                    return MaxLogins + ReserveLogins;
                }

                if (activeUsers.Values.Count < MaxLogins + ReserveLogins)
                {
                    avail = MaxLogins + ReserveLogins - activeUsers.Values.Count;
                }
                else
                {
                    ReleaseOld(a);
                    // Reserve at least 1 session for System Administrator if no current System Administrator connected
                    // so if someone is in the administrator tools they will not be locked out.
                    int adm = 0;
                    foreach (LoginLease l in activeUsers.Values)
                    {
                        if (l._authority.ToUpper() == "SYSADM")
                        {
                            adm++;
                        }
                    }
                    if (adm == 0)
                    {
                        avail = 1;
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
            return avail;
        }

        /// <summary>
        /// Builds an HTML fragment for display, and a MaxLogins of 999 or more is treated as
        /// unlimited with a fixed message. Below that, it shows the limit with the available count,
        /// or a red zero when none is free. Because LeasesAvailable can drop idle leases, building
        /// the summary can change the table. Any error gives a fallback text with the message.
        /// </summary>
        public static string LicenseSummary(int a)
        {
            string ls = "";
            try
            {
                int avail = LeasesAvailable(a, "", "");
                if (MaxLogins < 999 && avail > 0)
                {
                    ls += "<b>Concurrent logins:</b> " +
                        LoginLease.MaxLogins +
                        " <b>Available:</b> " +
                        LoginLease.LeasesAvailable(a, "", "") + " ";
                }
                else if (MaxLogins < 999 && avail <= 0)
                {
                    ls += "<b>Concurrent logins:</b> " +
                        LoginLease.MaxLogins +
                        " <b><font color='red'>AVAILABLE 0</font></b>";
                }
                else
                {
                    ls += "UYpu license supports unlimited access";
                }
            }
            catch (Exception e)
            {
                ls = "License information is not available " + e.Message;
            }
            return ls;
        }

        /// <summary>
        /// Uses the current HTTP session Timeout as the idle limit and removes every lease idle for
        /// at least that many minutes. It walks a copy of the values because removing from a
        /// Hashtable while enumerating it would throw. Any exception, such as having no current
        /// session, is swallowed and nothing further is released.
        /// </summary>
        private static void ReleaseOld(int a)
        {
            try
            {
                int timeout = System.Web.HttpContext.Current.Session.Timeout;

                TimeSpan e;
                foreach (LoginLease l in new ArrayList(activeUsers.Values))
                {
                    e = DateTime.Now - l.lastAccessed;
                    if (e.TotalMinutes >= timeout)
                    {
                        ReleaseLease(a, l._username, l._ipaddress);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes every lease with the given user id, walking a copy of the values for the same
        /// reason as ReleaseOld.
        /// </summary>
        private static void ReleaseUser(int a, int uid)
        {
            try
            {
                foreach (LoginLease l in new ArrayList(activeUsers.Values))
                {
                    if (l.UserId == uid)
                    {
                        ReleaseLease(a, l._username, l._ipaddress);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Removes one lease by its user-name-and-IP key. It does nothing when the table is null or
        /// the key is absent.
        /// </summary>
        public static void ReleaseLease(int a, string u, string ip)
        {
            if (activeUsers != null && activeUsers.ContainsKey(u + "-" + ip))
            {
                activeUsers.Remove(u + "-" + ip);
            }
        }
    }
}
