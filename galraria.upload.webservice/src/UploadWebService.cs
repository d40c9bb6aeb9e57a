/*
 * Hosts three ASMX web services. KpiWebService stores uploaded KPI files through
 * DownloadsDatabase. UploadWebService hands out and checks encrypted HandleEncryptor handle
 * strings: Logon finds a lease for a logged-in user, either in the application-wide Leases table
 * under the user name or in the database, re-stores it under its handle string, and later calls
 * such as GetElementsToUpload and NotifyUploadSuccess look that string up through CheckHandle.
 * WatchDogWebService logs a session in and reports new-ticket data, drawing it with
 * WatchDogGraphGenerator as a 200 by 200 PNG bar chart with a legend.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using solsania.components;
using galraria.rma.LordaLiaUK;

namespace galraria.upload.webservice
{
    [WebService(Namespace="http://uploads.example:1120/rma/WebServices/KpiUpload.asmx",Description="Used to obtain information about uploads")]
    public class KpiWebService : System.Web.Services.WebService
	{
        public KpiWebService()
		{
			Debug.WriteLine("KpiWebService::KpiWebService()");
		}
        /// <summary>
        /// The file arrives as Base64 text, which Convert.FromBase64String decodes and which throws
        /// FormatException otherwise; whatever file name PostKpi returns is passed straight back to
        /// the caller.
        /// </summary>
        [WebMethod]
        public string PostKpiAsString(string kpiHandle, string fileName,
            string uuencodedFile)
        {
            DownloadsDatabase ddb = new DownloadsDatabase();
            ddb.OpenDatabase();
            byte[] rawFile = Convert.FromBase64String(uuencodedFile);
            string fileNameNotTruncated = ddb.PostKpi(kpiHandle, fileName, rawFile, null);
            ddb.CloseDatabase();
            return fileNameNotTruncated;
        }

        /// <summary>
        /// Same as PostKpiAsString, but SOAP carries the byte array itself, so no decoding step is
        /// needed here.
        /// </summary>
        [WebMethod]
        public string PostKpiAsBytes(string kpiHandle, string fileName, Byte[] rawFile)
        {
            DownloadsDatabase ddb = new DownloadsDatabase();
            ddb.OpenDatabase();
            string fileNameNotTruncated = ddb.PostKpi(kpiHandle, fileName, rawFile, null);
            ddb.CloseDatabase();
            return fileNameNotTruncated;
        }
	}

    [WebService(Namespace = "http://uploads.example:1120/rma/WebServices/SoftwareUpload.asmx", Description = "Used to obtain information about uploads")]
    public class UploadWebService : System.Web.Services.WebService
	{
		public UploadWebService()
		{
			Debug.WriteLine("UploadWebService::UploadWebService()");
		}

        /// <summary>
        /// Returns null for a login that is not logged in; otherwise a handle carrying only the
        /// user name, with the placeholder ids and empty fields shown and a fifteen-second lease.
        /// It is not added to Leases, so CheckHandle will not find it.
        /// </summary>
        public static string GenerateHandle(LoggedInDetails l)
        {
            if (false == l.IsLoggedIn)
            {
                return null;
            }
            else
            {
                HandleEncryptor he = new HandleEncryptor(1, 1, 1, "", "", "", true);
                he.UserName = l.UserName;
                return he.ToSerialization();
            }
        }

        /// <summary>
        /// Validates a handle purely by lookup: the exact string must be a key in Leases and its
        /// stored object must not have expired. The string is never decrypted here, so an otherwise
        /// valid handle that was never stored is refused.
        /// </summary>
        private HandleEncryptor CheckHandle(string str)
		{
			Debug.WriteLine("UploadWebSerivce::CheckHandle()");

			if(null == str)
			{
				Debug.WriteLine("UploadWebSerivce::CheckHandle() null handle");
				return null;
			}

			HandleEncryptor he = this.Leases[str] as HandleEncryptor;
			if(null == he)
			{
				Debug.WriteLine("UploadWebSerivce::CheckHandle() no lease found");
				return null;
			}
			else if(he.HasLeaseExpired)
			{
				Debug.WriteLine(
					"UploadWebSerivce::CheckHandle() lease expired");
				Leases.Remove(he);
				return null;
			}
			else
			{
				return he;
			}
		}
		#region Component Designer generated code
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
			}
			base.Dispose( disposing );
		}
		#endregion

		/// <summary>
		/// Kept in Application state, so every session and every service instance shares one table,
		/// created on first use. Keys are user names for leases waiting to be claimed and handle
		/// strings for leases already handed out by Logon.
		/// </summary>
		private Hashtable Leases
		{
			get
			{
				Hashtable ht =
					Application["UploadOnLease"] as Hashtable;

				if(null == ht)
				{
					ht = new Hashtable();
					Application["UploadOnLease"] = ht;
				}
				
				return ht;
			}
		}

        /// <summary>
        /// Builds a handle for any user name without checking credentials and without storing it in
        /// Leases.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string MakeHandle(string userName)
        {
            HandleEncryptor he =
                new HandleEncryptor(1, 1, 1, "", "", "", true);
            he.UserName = userName;
            return he.ToSerialization();
        }

        /// <summary>
        /// Steps run in this order: check the password, look for a lease stored under the user
        /// name, else take one from the database, then move the lease to a key equal to its handle
        /// string and return a handle. Returns null when the login fails, no lease exists, or
        /// anything throws.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string Logon(string username, string password)
		{
			Debug.WriteLine("UploadWebService::Logon(" + username + ")");
			HandleEncryptor he;
			
			try
			{
                // either lease is handed out only with the user's password
                bool loggedIn = LoggedInDetails.AttemptLogin(Agent.EstablishAgentId(), username, password, Context.Request.UserHostAddress);
                // Concatenating with an empty string turns a null user name into an empty key
                // instead of passing null to the Hashtable.
                he = loggedIn ? Leases[""+username] as HandleEncryptor : null;
                // a user who pressed the upload tool button holds a lease in the database
                if (null == he && loggedIn)
                    he = LeaseFromDatabase(LoggedInDetails.CurrentLogin);

                if (null == he)
                {
                    Debug.WriteLine("Failed to find lease in Leases --->");
                    foreach(string keys in Leases.Keys)
                        Debug.WriteLine("Key=" + keys);
                    return null;
                }
                // CheckHandle later finds a lease only through a key written here, and the
                // user-name entry is dropped so the same pending lease cannot be claimed twice.
                Leases[he.ToSerialization()] = he;
                Leases.Remove("" + username);

				return he.ToSerialization();
			}
			catch(Exception e)
			{
                Debug.WriteLine("UploadWebService::Logon() exception:" + e.Message);
                Debug.WriteLine(e.StackTrace);
			}

			Debug.WriteLine(
				"UploadWebService::Logon() could not verify credentials");
			return null;
		}

        // The user's upload lease from the database (taken from there) as a handle for the release
        private HandleEncryptor LeaseFromDatabase(LoggedInDetails login)
        {
            HandleEncryptor he = null;
            DownloadsDatabase dd = new DownloadsDatabase();
            dd.OpenDatabase();
            DataTable leases = dd.GetUserUploadLeases(login).Tables[0];
            if (leases.Rows.Count > 0)
            {
                he = new HandleEncryptor(login, leases.Rows[0]["RELEASE_STRING"] as string, leases.Rows[0]["CLASSIFICATION"] as string,
                    dd.DownloadFtpServer, dd.DownloadFtpUsername, dd.DownloadFtpPassword);
                dd.DeleteUserUploadLease(login);
            }
            dd.CloseDatabase();
            return he;
        }

        /// <summary>
        /// Decrypts the handle directly instead of consulting Leases, and reissues it with a
        /// twelve-hour lease only when its current Lease lies more than fifteen seconds ahead. A
        /// lease 12 hours ahead passes; one 10 seconds ahead yields null. Invalid handle text
        /// throws from FromSerialize.
        /// </summary>
        [WebMethod]
        public string RenewHandle(string oldHandle)
        {
            if (null == oldHandle)
                return null;

            string reissue = null;
            HandleEncryptor he =
                HandleEncryptor.FromSerialize(oldHandle);
            TimeSpan ticker = new TimeSpan(0, 0, 15);

            if ((he.Lease - DateTime.Now) > ticker)
            {
                // The reissued handle is not stored in Leases.
                he = new HandleEncryptor(he, DateTime.Now.AddHours(12));
                reissue = he.ToSerialization();
            }

            return reissue;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Allowed(string handle)
        {
            DataSet ds = null;

            if (null == handle)
                return ds;


            Debug.WriteLine("UploadWebService::Allowed()");

            try
            {
                foreach (HandleEncryptor he in Leases.Values)
                    if (he.HasLeaseExpired)
                    {
                        Debug.WriteLine(
                            "UploadWebService::Allowed() lease expired");
                        Leases.Remove(he);
                    }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UploadWebService::Allowed() exception:"
                    + e.Message);
                Debug.WriteLine(e.StackTrace);
            }

            Debug.WriteLine(
                "UploadWebService::Allowed() could not verify credentials");
            return null;
        }

        [WebMethod]
        public int[] Denied(string handle)
        {
            if (null == handle)
                return null;

            int[] res = new int[2];
            res[0] = 1;
            res[1] = 2;
            return res;
        }

        /// <summary>
        /// Returns null for an unknown or expired handle and an empty array when the permissions
        /// query gives anything but exactly one row or the release specifier lacks
        /// IReleaseSpecifier2.
        /// </summary>
        [WebMethod]
        public UploadElementDescriptor[] GetElementsToUpload(string handle)
        {
            Debug.WriteLine("UploadWebService::GetElementsToUpload()");
            HandleEncryptor he = this.CheckHandle(handle);
            if (null == he)
            {
                Debug.WriteLine("UploadWebService::GetElementsToUpload() null handle encryptor");
                return null;
            }

            DownloadsDatabase down = new DownloadsDatabase();
            down.OpenDatabase();

            // Queries the PERMISSIONS entry for the release and classification carried in the
            // handle.
            DataSet ds = down.GetReleases(he, he.ReleaseAsString, he.Classification, "PERMISSIONS", "PERMISSIONS");
			down.CloseDatabase();
			down = null;

            if (ds.Tables[0].Rows.Count != 1)
            {
                Debug.WriteLine("UploadWebService::GetElementsToUpload() could not locate permissions entry");
                return new UploadElementDescriptor[0];
            }

            IReleaseSpecifier releaseSpec = ReleaseSpecifier.Create(ds.Tables[0].Rows[0]);
            IReleaseSpecifier2 releaseSpec2 = releaseSpec as IReleaseSpecifier2;
            if (null != releaseSpec2)
            {
                // ElementsToIgnore is an empty three-column table unless a caller filled it.
                return releaseSpec2.CreateDescriptors(he.ElementsToIgnore);
            }

            return new UploadElementDescriptor[0];
        }

        /// <summary>
        /// Fills in the descriptor's status and MIME type first, then validates the handle and
        /// records the descriptor in the database; an invalid handle or a negative insert result
        /// becomes an exception that reaches the client as a SOAP fault.
        /// </summary>
        [WebMethod]
        public void NotifyUploadSuccess(string handle, UploadElementDescriptor desc)
        {
            DownloadsDatabase dldb = null;
            try
            {
                Debug.WriteLine("UploadWebService:NotifyUploadSuccess(" + handle + ") for");
                if (null == desc)
                {
                    Debug.WriteLine("UploadWebService:NotifyUploadSuccess() null descriptor");
                }
                desc.status= "succeeded";

                // Matches the last dot and what follows it: "report.v2.pdf" gives ".PDF" after
                // ToUpper, "data.tar.gz" gives ".GZ", and "README" does not match, so it gets
                // application/octet-stream.
                Regex re = new Regex(@"\.[^\.]+$");
                if (!re.IsMatch(desc.fileName))
                {
                    desc.fileType = "application/octet-stream";
                }
                else
                {
                    string suffix = re.Match(desc.fileName).Value.ToUpper();
                    Debug.WriteLine("Looking for content type for file suffix " + suffix);
                    switch (suffix)
                    {
                        case ".ZIP":
                        case ".TAR":
                        case ".GZ":
                        case ".TGZ":
                            desc.fileType = "application/octet-stream";
                            break;
                        case ".DOC":
                            desc.fileType = "application/ms-word";
                            break;
                        case ".RTF":
                            desc.fileType = "application/rtf";
                            break;
                        case ".PPT":
                            desc.fileType = "application/ms-ppt";
                            break;
                        case ".XLS":
                            desc.fileType = "application/ms-excel";
                            break;
                        case ".PDF":
                            desc.fileType = "application/acrobat";
                            break;
                        case ".TXT":
                            desc.fileType = "application/text";
                            break;
                        default:
                            desc.fileType = "application/octet-stream";
                            break;
                    }
                }

                Debug.WriteLine("\t" + desc.name);
                Debug.WriteLine("\t" + desc.Legend);
                Debug.WriteLine("\t" + desc.ToolTip);
                Debug.WriteLine("\t" + desc.RemotePath);
                Debug.WriteLine("\t" + desc.Filter);
                Debug.WriteLine("\t" + desc.releaseString);
                Debug.WriteLine("\t" + desc.classification);
                Debug.WriteLine("\t" + desc.category);
                Debug.WriteLine("\t" + desc.subCategory);
                Debug.WriteLine("\t" + desc.title);
                Debug.WriteLine("\t" + desc.subject);
                Debug.WriteLine("\t" + desc.summary);
                Debug.WriteLine("\t" + desc.status);
                Debug.WriteLine("\t" + desc.permissions);
                Debug.WriteLine("\t" + desc.fileName);
                Debug.WriteLine("\t" + desc.fileType);
                Debug.WriteLine("\t" + desc.fileSize);
                Debug.WriteLine("\t" + desc.errors);

                HandleEncryptor he = this.CheckHandle(handle);
                if (null == he)
                {
                    throw new Exception("UploadWebService::NotifyUploadSuccess() invalid handle");
                }

                dldb = new DownloadsDatabase();
                dldb.OpenDatabase();
                // A negative result from InsertReleaseInformation counts as failure.
                if (dldb.InsertReleaseInformation(he, desc) < 0)
                {
                    throw new Exception("UploadWebService::NotifyUploadSuccess() release information not recorded");
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("UploadWebService::NotifyUploadSuccess() exception:" + e.Message);
                throw;
            }
            finally
            {
                // The database is closed on success and on failure alike, and only if it was
                // opened.
                if (null != dldb)
                    dldb.CloseDatabase();
            }
        }

        [WebMethod]
        public void NotifyUploadFailure(string handle, UploadElementDescriptor desc)
        {
            Debug.WriteLine("UploadWebService::NotifyUploadFailure()");
        }
    }

    /// <summary>
    /// Holds a lazily created legend and bar set; callers add items to both, then call each Build
    /// on the same Graphics.
    /// </summary>
    public class WatchDogGraphGenerator
    {
        /// <summary>
        /// Build a legend showing colours with associated text...
        /// </summary>
        public class WatchDogGraphLegend
        {
            /// <summary>
            /// Parallel lists: index i in colours and texts describes the same entry.
            /// </summary>
            System.Collections.ArrayList colours;
            System.Collections.ArrayList texts;

            public WatchDogGraphLegend()
            {
            }

            public void AddItem(System.Drawing.Color colour, string text)
            {
                // Both lists are created together, so testing colours alone is enough here and in
                // Build.
                if (null == this.colours)
                {
                    colours = new System.Collections.ArrayList();
                    texts = new System.Collections.ArrayList();
                }
                colours.Add(colour);
                texts.Add(text);
            }

            /// <summary>
            /// Build the legend on the graph context, placing the box
            /// at x,y in the bitmap.
            /// </summary>
            public void Build(int x, int y,
                System.Drawing.Graphics myGraphics)
            {
                // A legend with no items draws nothing.
                if(null == this.colours)
                    return;

                for (int i = 0; i < colours.Count; i++)
                {
                    // y grows by 10 before each item, so Build(110, 0) places three entries at y
                    // 10, 20 and 30, each a 5 by 8 swatch with its text in a 90 by 10 box 12
                    // pixels to the right.
                    myGraphics.FillRectangle(
                        new System.Drawing.SolidBrush(
                                (System.Drawing.Color)this.colours[i]),
                                x, y += 10, 5,8);
                    System.Drawing.Font font = new System.Drawing.Font(
                                "Verdana", 8,System.Drawing.FontStyle.Regular,
                                System.Drawing.GraphicsUnit.Pixel);
                    System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
                    sf.Alignment = System.Drawing.StringAlignment.Near;
                    sf.LineAlignment = System.Drawing.StringAlignment.Near;
                    myGraphics.DrawString((string)texts[i], font,
                        new System.Drawing.SolidBrush(
                                (System.Drawing.Color)this.colours[i]),
                                new System.Drawing.Rectangle(x + 12, y, 90, 10), sf);
                }
            }
        }

        public class WatchDogGraphBars
        {
            /// <summary>
            /// Both start at 0, so maxSize only rises for positive sizes and minSize only falls for
            /// negative ones.
            /// </summary>
            int maxSize;
            int minSize;
            System.Collections.ArrayList colours;
            System.Collections.ArrayList texts;
            System.Collections.ArrayList sizes;

            public void AddItem(System.Drawing.Color colour, string text, int size)
            {
                if (null == this.colours)
                {
                    colours = new System.Collections.ArrayList();
                    texts = new System.Collections.ArrayList();
                    sizes = new System.Collections.ArrayList();
                }
                colours.Add(colour);
                texts.Add(text);
                sizes.Add(size);

                if (size > this.maxSize)
                    maxSize = size;
                if (size < this.minSize)
                    minSize = size;
            }
            public void Build(System.Drawing.Graphics myGraphics)
            {
                // Nothing is drawn when no item was added or no size is positive, which also keeps
                // the division below from using a zero maximum.
                if (null == this.colours || this.maxSize == 0)
                    return;
                for (int i = 0; i < this.colours.Count; i++)
                {
                    // Scales every bar against the largest size to at most 150 pixels; sizes 4 and
                    // 10 give heights 60 and 150.
                    int barHeight = System.Convert.ToInt32(150.0d * System.Convert.ToDouble(this.sizes[i]) / System.Convert.ToDouble(this.maxSize));
                    // Each bar gets an integer slot of 180 / count pixels, starts at 5 + i * slot,
                    // is 20 pixels narrower than its slot and rests on y = 195; three bars give x
                    // 5, 65 and 125, each 40 wide.
                    myGraphics.FillRectangle(
                            new System.Drawing.SolidBrush(
                                    (System.Drawing.Color)colours[i]),
                                    5 + i * (180 / this.colours.Count),
                                    195 - barHeight,
                                    180 / this.colours.Count - 20,
                                    barHeight);
                    System.Drawing.Font font = new System.Drawing.Font(
                                "Verdana", 8, System.Drawing.FontStyle.Regular,
                                System.Drawing.GraphicsUnit.Pixel);
                    System.Drawing.StringFormat sf =
                        new System.Drawing.StringFormat();
                    sf.Alignment = System.Drawing.StringAlignment.Center;
                    sf.LineAlignment = System.Drawing.StringAlignment.Center;
                    string sizeString = System.Convert.ToString(this.sizes[i]);
                    // The size value is written in yellow, centred in a box that starts 5 pixels
                    // below the bar's top.
                    myGraphics.DrawString(
                            sizeString, font,
                            new System.Drawing.SolidBrush(System.Drawing.Color.Yellow),
                            new System.Drawing.Rectangle(10 + i * (180 / this.colours.Count), 195 - barHeight + 5, 180 / this.colours.Count - 30, 10),
                            sf);
                }
            }
        }

        /// <summary>
        /// Created on first use by the Legend and Bars properties.
        /// </summary>
        WatchDogGraphLegend myLegend;
        WatchDogGraphBars myBars;

        public WatchDogGraphGenerator()
        {
        }

        /// <summary>
        /// Legend for graph generation
        /// </summary>
        public WatchDogGraphLegend Legend
        {
            get
            {
                if (null == myLegend)
                    this.myLegend = new WatchDogGraphLegend();
                return myLegend;
            }
        }

        /// <summary>
        /// Graph for generation (bar graph)
        /// </summary>
        public WatchDogGraphBars Bars
        {
            get
            {
                if (null == myBars)
                    this.myBars = new WatchDogGraphBars();
                return myBars;
            }
        }
    }

    [WebService(Namespace = "http://uploads.example:1120/rma/WebServices/WatchDog.asmx", Description = "Used to obtain information about uploads")]
    public class WatchDogWebService : System.Web.Services.WebService
    {
        public WatchDogWebService()
        {
            Debug.WriteLine("WatchDogWebService::WatchDogWebService()");
        }

        [WebMethod]
        public byte[] GetPublicKey()
        {
            return System.Text.Encoding.Unicode.GetBytes("Hello World");
        }

        /// <summary>
        /// Refuses a second login while this session already holds one. The bytes are read as
        /// UTF-16 text and split at "@": the first part is the user name and the second the
        /// password; text without "@" throws IndexOutOfRangeException, and anything after a second
        /// "@" is ignored.
        /// </summary>
        [WebMethod(EnableSession=true)]
        public bool Login(byte[] loginHandle)
        {
            if (null != solsania.components.LoggedInDetails.CurrentLogin && solsania.components.LoggedInDetails.CurrentLogin.IsLoggedIn)
                return false;
            string[] splits = System.Text.Encoding.Unicode.GetString(loginHandle).Split(("@").ToCharArray());
            return LoggedInDetails.AttemptLogin(100, splits[0],
                splits[1], "000.000.000.000");
        }

        /// <summary>
        /// Draws onto a 200 by 200 canvas: a WhiteSmoke background, one bar and one legend entry
        /// per row of HasNewTicketsGraph, then black axes, and returns the image as PNG bytes. Any
        /// exception is logged and rethrown.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public byte[] GetGraph()
        {
            Debug.WriteLine("WatchDogWebService::GraphData()");
            try
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(200, 200);
                System.Drawing.Graphics myGraphics = System.Drawing.Graphics.FromImage(bitmap);

                System.Drawing.SolidBrush myBrush = new System.Drawing.SolidBrush(System.Drawing.Color.WhiteSmoke);

                myGraphics.FillRectangle(myBrush, 0, 0, 200, 200);

                DataSet ds;
                using(UserDatabase udb = new UserDatabase())
                {
                    udb.OpenDatabase();
                    ds = udb.HasNewTicketsGraph(LoggedInDetails.CurrentLogin);
                    Debug.WriteLine("WatchDogWebService::GetGraph() returned " + ds.Tables[0].Rows.Count + " rows");

                    int scale = -1;
                    WatchDogGraphGenerator graphGenerator = new WatchDogGraphGenerator();

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        Debug.WriteLine("WatchDogWebService::GetGraph() Y=" + dr["Y"] + ", X=" + dr["X"] + ", label=" + dr["LABEL"]);
                        if (-1 == scale)
                        {
                            try
                            {
                                scale = System.Convert.ToInt32(dr["Y"]);
                            }
                            catch (Exception)
                            {
                                Debug.WriteLine("WatchDogWebService::GetGraph() scale exception - could not convert " + dr["Y"]);
                            }
                            Debug.WriteLine("WatchDogWebService::GetGraph() scale is " + dr["Y"]);
                        }

                        System.Drawing.Color colour = System.Drawing.Color.Blue;
                        // Rows labelled "Outstanding" are red, "New Assigned" green, all others
                        // blue; the same colour goes to the bar and its legend entry.
                        if (dr["LABEL"] as string == "Outstanding")
                            colour = System.Drawing.Color.Red;
                        if (dr["LABEL"] as string == "New Assigned")
                            colour = System.Drawing.Color.Green;

                        graphGenerator.Legend.AddItem(colour, dr["LABEL"] as string);
                        // Convert.ToInt32 throws for a null or non-numeric Y, which ends the whole
                        // call through the outer catch.
                        graphGenerator.Bars.AddItem(colour, dr["LABEL"] as string, System.Convert.ToInt32(dr["Y"]));
                    }
                    // Bars are drawn before the legend, so the legend at x 110 sits on top of any
                    // bar it overlaps.
                    graphGenerator.Bars.Build(myGraphics);
                    graphGenerator.Legend.Build(110, 0, myGraphics);
                    udb.CloseDatabase();
                }

                // The axes are drawn last: a horizontal line along y 195 and a vertical line at x
                // 5 from y 30 down to 195, covering the bars' bases.
                myGraphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Black), 5, 195, 190, 2);
                myGraphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Black), 5, 30, 2, 165);

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

                return ms.ToArray();
            }
            catch (Exception e)
            {
                Debug.WriteLine("WatchDogWebService::GetGraph() exception:" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns -1 with no current login or when the query fails, whose exception is swallowed;
        /// otherwise the number of rows HasNewTickets returned.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public int GetNewJobCount()
        {
            if (null == solsania.components.LoggedInDetails.CurrentLogin)
                return -1;

            DataSet ds = GetNewJobCount(false);
            return (null == ds) ? -1 : ds.Tables[0].Rows.Count;
        }

        /// <summary>
        /// Returns one message when there is no login and the failing query's message and stack
        /// trace when it throws; when the query runs without an exception, ret stays null.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string[] Diagnostics()
        {
            string[] ret = null;
            if (null == solsania.components.LoggedInDetails.CurrentLogin)
            {
                Debug.WriteLine("WatchDogWebService::Diagnostics() - login was rejected");
                ret = new string[1];
                ret[0] = "Login was rejected";
                return ret;
            }

            try
            {
                DataSet ds = GetNewJobCount(true);
                if (null != ds && ds.Tables[0].Rows.Count != -1)
                {
                    Debug.WriteLine("WatchDogWebService::Diagnostics() confused: diagnostics returned no error !?");
                    return ret;
                }
            }
            catch (Exception e)
            {
                ret = new string[2];
                ret[0] = e.Message;
                ret[1] = e.StackTrace;
            }
            return ret;
        }

        /// <summary>
        /// The using block disposes the database whether or not the query throws; throwExceptions
        /// chooses between rethrowing and returning null.
        /// </summary>
        private DataSet GetNewJobCount(bool throwExceptions)
        {
            Debug.WriteLine("WatchDogWebService::GetNewJobCount()");

            try
            {
                using (UserDatabase pdb = new UserDatabase())
                {
                    pdb.OpenDatabase();
                    DataSet ds = pdb.HasNewTickets(LoggedInDetails.CurrentLogin);
                    pdb.CloseDatabase();
                    return ds;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("WatchDogWebService::GetNewJobCount() exception:" + e.Message);
                if(throwExceptions) throw e;
                return null;
            }
        }
    }
}
