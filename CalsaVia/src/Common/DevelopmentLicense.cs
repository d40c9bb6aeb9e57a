/*
 * Supplies a fixed development license profile and also acts as the database factory, choosing
 * Npgsql or SQL Server types on every call from CalsaViaDatabase.UsePostgreSQL. Connections always
 * come back wrapped in MSSQLConnectionWrapper, and the SQL Server command and adapter methods
 * unwrap that wrapper to reach the real SqlConnection. The SQL Server connection string is built
 * on first use from the machine name or a DATABASE_SOURCE setting, tested by opening a connection,
 * and then cached in a static field shared by all instances. The cookie helpers and the console
 * Main use DownloadServer, which DES-encrypts strings as colon-separated hex and streams as raw
 * bytes.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Npgsql;

using CalsaVia.Interfaces;
using CalsaVia.Common;

namespace CalsaVia.Common
{
    /// <summary>
    /// Every license query answers with a constant: a valid trial with three logins and two reserve
    /// logins, and every product, feature and remote-access switch off.
    /// </summary>
    public class DevelopmentLicense : ICalsaViaLicense, ICalsaViaDownloadLicense
    {
        public void ResetLicences()
        {

        }

        public string DescribeLicences()
        {
                return "Development License";
        }

        public DateTime GetFirstLicenseInstallationDate()
        {
            // Subtracts 999 years from the current time, so the reported installation date always
            // lies far in the past.
            return DateTime.Now.AddYears(-999);
        }

        public bool RemoteAccess()
        {
            return false;
        }

        public bool TrialLicense()
        {
            return true;
        }

        public bool TrialValid()
        {
            return true;
        }

        /// <summary>
        /// TrialLicense and TrialValid both answer true, yet zero time is reported as left on the
        /// trial.
        /// </summary>
        public int TimeLeftOnTrial()
        {
            return 0;
        }

        public int GetMaxLogins()
        {
            return 3;
        }

        public int GetReserveLogins()
        {
            return 2;
        }

        public int GetMaxSupport()
        {
            return 0;
        }

        public int GetMaxEndUser()
        {
            return 0;
        }

        public bool TeeChartsEnabled()
        {
            return false;
        }

        public bool UploadSystemEnabled()
        {
            return false;
        }

        public bool InboundEmailsEnabled()
        {
            return false;
        }

        public bool MultiAgentsEnabled()
        {
            return false;
        }

        #region Methods related to products the customer is licensed to have

        public bool SupportsTT()
        {
            return false;
        }

        public bool SupportsRMA()
        {
            return false;
        }

        public bool SupportsSL()
        {
            return false;
        }

        public bool SupportsFR()
        {
            return false;
        }

        #endregion

		static DevelopmentLicense()
		{
		}

        /// <summary>
        /// Shared by every instance and stays null until the first SQL Server call of
        /// ConnectionStringForDatabase; after that the same string is returned for every database
        /// name.
        /// </summary>
        static private string cxnString = null;
        public IDbConnection CreateConnectionForDatabase(string dbName)
        {
            // This local variable hides the static cache of the same name, and only
            // ConnectionStringForDatabase writes that cache.
            string cxnString = ConnectionStringForDatabase(dbName);

            // The Npgsql connection is wrapped as well, so both backends hand out the do-nothing
            // transaction from the parameterless BeginTransaction; for this wrapper TrueConnection
            // yields null.
            if (CalsaViaDatabase.UsePostgreSQL)
                return new MSSQLConnectionWrapper(new NpgsqlConnection(cxnString));
            return new MSSQLConnectionWrapper(cxnString);
        }

        /// <summary>
        /// The PostgreSQL path asks the wrapper, which forwards to Npgsql. The SQL Server path
        /// requires cxn to be an MSSQLConnectionWrapper: any other connection makes ourHandle null,
        /// and reading TrueConnection then throws NullReferenceException.
        /// </summary>
        public IDbCommand CreateCommand(string cmdText, IDbConnection cxn)
        {
            if (CalsaViaDatabase.UsePostgreSQL)
            {
                IDbCommand cmd = cxn.CreateCommand();
                cmd.CommandText = cmdText;
                return cmd;
            }
            MSSQLConnectionWrapper ourHandle = cxn as MSSQLConnectionWrapper;

            return new SqlCommand(cmdText, ourHandle.TrueConnection);
        }

        public IDbDataAdapter CreateDataAdapter()
        {
            if (CalsaViaDatabase.UsePostgreSQL)
                return new NpgsqlDataAdapter();
            return new SqlDataAdapter();
        }

        /// <summary>
        /// The command is cast with as, so it has to come from CreateCommand under the same
        /// UsePostgreSQL setting.
        /// </summary>
        public IDbDataAdapter CreateDataAdapter(IDbCommand cmd)
        {
            if (CalsaViaDatabase.UsePostgreSQL)
                return new NpgsqlDataAdapter(cmd as NpgsqlCommand);
            return new SqlDataAdapter(cmd as SqlCommand);
        }

        public IDbDataAdapter CreateDataAdapter(string statement, IDbConnection cxn)
        {
            if (CalsaViaDatabase.UsePostgreSQL)
                return CreateDataAdapter(CreateCommand(statement, cxn));
            MSSQLConnectionWrapper ourHandle = cxn as MSSQLConnectionWrapper;
            // Unlike CreateCommand, this path also accepts a bare SqlConnection, using it directly
            // when cxn is not the wrapper.
            SqlConnection trueCxn = (ourHandle != null) ? ourHandle.TrueConnection : cxn as SqlConnection;

            return new SqlDataAdapter(statement, trueCxn);
        }

        /// <summary>
        /// PostgreSQL reads the configured string on every call and never uses the cache. SQL
        /// Server builds its string only on the first call, so a DATABASE_SOURCE change after that
        /// has no effect until the process restarts.
        /// </summary>
        public string ConnectionStringForDatabase(string dbName) {
            // A PostgreSQL database is named by a full Npgsql connection string in configuration
            if (CalsaViaDatabase.UsePostgreSQL)
                return CalsaViaDatabase.sParameter("DATABASE_CXN_STRING");

            // Allow the database server to be overridden in configuration
            string machinename = Environment.MachineName.ToUpper();

            if (System.Configuration.ConfigurationManager.AppSettings["DATABASE_SOURCE"] != null)
            {
                // The configured server name is used as written; only the machine-name default is
                // upper-cased.
                machinename = System.Configuration.ConfigurationManager.AppSettings["DATABASE_SOURCE"];
            }

            // Cache this locally to improve performance.
            if (cxnString == null)
            {
                // The default targets the solsania_db catalog on the chosen server with the
                // development login.
                cxnString = String.Format("Data Source={0};Initial Catalog=solsania_db;Password=YOUR_DB_PASSWORD;User ID=dev_login;", machinename);
                
                // Development machines use the shared support database rather than a local machine database
                if (System.Environment.MachineName.ToUpper().StartsWith("DEVCLIENT1"))
                {
                    cxnString = String.Format("Network Library=DBMSSOCN;Data Source=DEVSERVER;Initial Catalog=sds_db;Password=YOUR_SUPPORT_DB_PASSWORD;User ID=support_login;");
                }
                else if (System.Environment.MachineName.ToUpper().StartsWith("DEVCLIENT2"))
                {
                    cxnString = String.Format("Network Library=DBMSSOCN;Data Source=DEVSERVER;Initial Catalog=sds_db;Password=YOUR_SUPPORT_DB_PASSWORD;User ID=support_login;");
                }

                // This second chain runs after the first, so a later match overwrites an earlier
                // one; names starting with DEVCLIENT1, DEVCLIENT2 or DEVSERVER all end with the
                // same sds_db string, which already names the DBMSSOCN library.
                if (System.Environment.MachineName.ToUpper().StartsWith("DEVCLIENT1"))
                {
                    cxnString = String.Format("Network Library=DBMSSOCN;Data Source=DEVSERVER;Initial Catalog=sds_db;Password=YOUR_SUPPORT_DB_PASSWORD;User ID=support_login;");
                }
                else if (System.Environment.MachineName.ToUpper().StartsWith("DEVSERVER"))
                {
                    cxnString = String.Format("Network Library=DBMSSOCN;Data Source=DEVSERVER;Initial Catalog=sds_db;Password=YOUR_SUPPORT_DB_PASSWORD;User ID=support_login;");
                
                }

                // The following catches case where NetLib=DBMSSOCN may be required (but is not system default
                try
                {
                    System.Data.SqlClient.SqlConnection x = new SqlConnection(cxnString);
                    x.Open();
                    x.Close();
                }
                catch (Exception)
                {
                    // The prefix is added only once: the support-database strings already contain
                    // DBMSSOCN, so a failed probe leaves them unchanged.
                    if (cxnString.ToUpper().IndexOf("DBMSSOCN") == -1)
                    {
                        cxnString = "Network Library=DBMSSOCN;" + cxnString;
                    }
                }
            }
            
            return cxnString;
        }



        public IStoredProcedureBuilder CreateStoredProcedureBuilder(string withName)
        {
            // The builder type follows the same flag as the connection, so a procedure built here
            // matches connections made by CreateConnectionForDatabase under the same setting.
            if (CalsaViaDatabase.UsePostgreSQL)
                return new PostgreSQLStoredProcedureBuilder(withName);
            return new MSSqlStoredProcedureBuilder(withName);
        }

        public IStoredProcedureBuilder CreateStoredProcedureBuilder(ILoggedInDetails logonSpec, string withName)
        {
            if (CalsaViaDatabase.UsePostgreSQL)
                return new PostgreSQLStoredProcedureBuilder(logonSpec, withName);
            return new MSSqlStoredProcedureBuilder(logonSpec, withName);
        }

        /// <summary>
        /// No optional feature exists under this license: every type is reported as absent, and
        /// GetFeature gives null for it.
        /// </summary>
        public bool HasFeature(Type t)
        {
            return false;
        }

        public object GetFeature(Type t) {
            return null;
        }

        // Direct to new release of the two executables
        public string UploadToolUrl {
            get {
                // Machines whose upper-cased name starts with DEVSERVER get the dev server's web
                // host; every other machine points at localhost, with the same tool path appended.
                string host = (Environment.MachineName.ToUpper().StartsWith("DEVSERVER")) ? "http://devserver.example:1120/" : "http://localhost/";

                return host + "galraria.rma/rma_htm/panes/uploads/notouchdeployment/galraria.upload.exe";
            }
        }

        public string DownloadUrl {
            get {return "testdownload.aspx";}
		}
		
		/// <summary>
		/// The FTP server, user name and password for downloads are fixed constants here rather
		/// than configuration values.
		/// </summary>
		public string DownloadFtpServer
				{
			get
				{
				return "devserver.example";
				}
				}
				public string DownloadFtpUsername
				{
			get
				{
				return "ftpupload";
				}
				}
				public string DownloadFtpPassword
				{
			get
				{
				return "YOUR_FTP_PASSWORD";
				}
				}
				
				
        /// <summary>
        /// Loads the assembly by its display name. If that returns null, it loads the file from the
        /// bin folder under the application base instead. It then creates the type by its full name
        /// with a parameterless constructor, returning it as object for the caller to cast.
        /// </summary>
        public object ReleaseTreeImplementation {
            get {
                string assemblyName = "galraria.rma";
                if (assemblyName == null || assemblyName == "") {
                    return null;
                }

                // Load the assembly into our domain - this code has been changed as there was a strange error thrown when all the
                // assemblies are allegedly loaded but are not by default if you are running off locahost
                // So do this explicitly and hope all hell doesn't break loose 

                Assembly a = Assembly.Load(assemblyName);

                if ( a == null )
                {
                    assemblyName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "/bin/" + assemblyName;
                    a = Assembly.LoadFrom ( assemblyName ) ;
                }

                // Assembly.CreateInstance returns null when the named type is not in the assembly,
                // so callers can get null here.
                return a.CreateInstance ( "galraria.rma.LordaLiaUK.BtListSoftwareDownloadImpl" );
            }
        }

        /// <summary>
        /// Encrypts the whole stream with the fixed cookie key and stores it as Base64, since a
        /// cookie value must be text. memStream should be at position 0, because EncryptStream
        /// counts the bytes it reads against the stream's full Length.
        /// </summary>
        public System.Web.HttpCookie ToCookie(string name, System.IO.MemoryStream memStream)
        {
            HttpCookie translate = new HttpCookie(name);
            DownloadServer ds = new DownloadServer();
            string tempEncodedKey = Convert.ToBase64String(ds.EncryptStream(memStream, "CHANGEME").ToArray());
            translate.Value = tempEncodedKey;
            // Path "/" sends the cookie with every request to the site, and Secure false lets it
            // travel over plain HTTP as well.
            translate.Path = "/";
            translate.Secure = false;
            return translate;
        }

        /// <summary>
        /// The reverse of ToCookie, using the same key. A value that is not Base64 throws
        /// FormatException, and one encrypted under another key normally fails padding removal with
        /// a CryptographicException. The returned stream starts at position 0.
        /// </summary>
        public System.IO.MemoryStream FromCookie(System.Web.HttpCookie translate)
        {
            byte[] memKey = Convert.FromBase64String(translate.Value);
            DownloadServer ds = new DownloadServer();
            return ds.DecryptStream(new System.IO.MemoryStream(memKey), "CHANGEME");
        }
    }
}

namespace CalsaVia.Common {
    using System;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Every method uses DES in ECB mode with a null IV, and the key is the ASCII bytes of useKey.
    /// DES needs an 8-byte key, so a key such as "12345678" works, while other lengths throw when
    /// the encryptor or decryptor is created.
    /// </summary>
    [ComVisible(false)]
    public class DownloadServer : ITripleDESEncryptString {

        public DownloadServer() {

        }

        /// <summary>
        /// Expects the colon-separated hex text that EncryptString produces, for example "0A:FF"
        /// for the two bytes 10 and 255. An empty input splits into one empty piece, and byte.Parse
        /// then throws FormatException.
        /// </summary>
        public string DecryptString(string tbd, string useKey) {

            // The hex character string is represented as a string - lets translate that to our bytes

            string[] vals;
            byte[] eStr, original;
            int i;

            vals = tbd.Split(new Char[] {':'});
            eStr = new byte[vals.Length];

            for (i=0;i<vals.Length;i++) {
                eStr[i] = byte.Parse(vals[i],System.Globalization.NumberStyles.HexNumber);
            }

            MemoryStream mIn = new MemoryStream(eStr);
            MemoryStream mOut = new MemoryStream();
            byte[] byIn = new byte[100];

            long lenProcessed = 0;
            long len = mIn.Length;

            int nReadLen;

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.ECB;
            // With padding off, the input must be a whole number of 8-byte blocks. The padding
            // bytes EncryptString added stay in the output, so a 5-character text comes back with
            // three trailing characters of code 3.
            des.Padding = PaddingMode.None;
            CryptoStream csDecrypt = new CryptoStream(mOut, des.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(useKey), null), CryptoStreamMode.Write);

            while(lenProcessed < len) {
                nReadLen = mIn.Read(byIn,0,100);
                csDecrypt.Write(byIn,0,nReadLen);
                lenProcessed += nReadLen;
            }

            csDecrypt.Close();

            string clear = "";
            original = mOut.ToArray();
            for (i=0;i<original.Length;i++) {
                // Each byte becomes the char with the same code, the reverse of Convert.ToByte in
                // EncryptString.
                clear = clear + Convert.ToChar(original[i]);
            }

            return clear;
        }

        /// <summary>
        /// Converts each char to one byte, so any char above code 255 throws OverflowException. It
        /// encrypts with the default PKCS7 padding and writes every cipher byte as two hex digits
        /// followed by a colon, then trims the final colon. An empty string still yields one 8-byte
        /// block, which is 8 hex pairs.
        /// </summary>
        public string EncryptString(string tbd, string useKey) {
            int i;
            byte[] forEncrypt = new byte[tbd.Length];

            for (i=0;i<tbd.Length;i++) {
                forEncrypt[i] = Convert.ToByte(tbd[i]);
            }

            MemoryStream mIn = new MemoryStream(forEncrypt);
            MemoryStream mOut = new MemoryStream();
            byte[] byIn = new byte[100];

            long lenProcessed = 0;
            long len = mIn.Length;

            int nReadLen;

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.ECB;
            CryptoStream csEncrypt;
            try {
            csEncrypt = new CryptoStream(mOut, des.CreateEncryptor(System.Text.Encoding.ASCII.GetBytes(useKey),null), CryptoStreamMode.Write);

            // Copies the input in 100-byte chunks until the count of bytes read reaches the input
            // length.
            while(lenProcessed < len) {
                nReadLen = mIn.Read(byIn,0,100);
                csEncrypt.Write(byIn,0,nReadLen);
                lenProcessed += nReadLen;
            }

            // Closing the crypto stream writes the final padded block; mOut is read only after
            // this.
            csEncrypt.Close();
            } catch (Exception eX) {
                throw eX;
            }

            string encrypted = "";
            byte[] wholeThing = mOut.ToArray();
            for (i=0;i<wholeThing.Length;i++) {
                encrypted = encrypted + String.Format("{0:X2}:", wholeThing[i]);
            }
            encrypted = encrypted.TrimEnd(new char[]{':'});
            return encrypted;
        }

        /// <summary>
        /// Reads from the current position until the count of bytes read equals dataIn.Length, so
        /// the input must start at position 0. It returns a new stream over the cipher bytes, also
        /// at position 0, so it can go straight into DecryptStream or ToArray.
        /// </summary>
        public MemoryStream EncryptStream(MemoryStream dataIn, string useKey) {
            MemoryStream mOut = new MemoryStream();
            byte[] byIn = new byte[100];

            long lenProcessed = 0;
            long len = dataIn.Length;

            int nReadLen;

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.ECB;
            CryptoStream csEncrypt = null;
            try {
                csEncrypt = new CryptoStream(mOut, des.CreateEncryptor(System.Text.Encoding.ASCII.GetBytes(useKey), null), CryptoStreamMode.Write);

                while (lenProcessed < len) {
                    nReadLen = dataIn.Read(byIn, 0, 100);
                    csEncrypt.Write(byIn, 0, nReadLen);
                    lenProcessed += nReadLen;
                }

                // FlushFinalBlock must run before ToArray, otherwise the last padded block would
                // be missing from the result.
                csEncrypt.FlushFinalBlock();
                return new MemoryStream(mOut.ToArray());
            } catch (Exception eX) {
                throw eX;
            } finally {
                csEncrypt.Close();
            }
        }

        /// <summary>
        /// Mirrors EncryptStream with the default PKCS7 padding, so FlushFinalBlock strips the
        /// padding and returns exactly the original bytes. A wrong key or a length that is not a
        /// multiple of 8 normally throws CryptographicException at that step.
        /// </summary>
        public MemoryStream DecryptStream(MemoryStream dataIn, string useKey) {
            MemoryStream mOut = new MemoryStream();
            byte[] byIn = new byte[100];

            long lenProcessed = 0;
            long len = dataIn.Length;

            int nReadLen;

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.ECB;
            CryptoStream csDecrypt = null;

            try {
                csDecrypt = new CryptoStream(mOut, des.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(useKey), null), CryptoStreamMode.Write);

                while (lenProcessed < len) {
                    nReadLen = dataIn.Read(byIn, 0, 100);
                    csDecrypt.Write(byIn, 0, nReadLen);
                    lenProcessed += nReadLen;
                }

                csDecrypt.FlushFinalBlock();
                return new MemoryStream(mOut.ToArray());
            } catch (Exception) {
                throw;
            } finally {
                csDecrypt.Close();
            }
        }


        /// <summary>
        /// Runs the same steps as DecryptString: hex parsing, unpadded decryption, and one char per
        /// byte, with the padding bytes left in the output.
        /// </summary>
        public string DecryptStringDES(string tbd, string useKey) {

            // The hex character string is represented as a string - lets translate that to our bytes

            string[] vals;
            byte[] eStr, original;
            int i;

            vals = tbd.Split(new Char[] {':'});
            eStr = new byte[vals.Length];

            for (i=0;i<vals.Length;i++) {
                eStr[i] = byte.Parse(vals[i],System.Globalization.NumberStyles.HexNumber);
            }

            MemoryStream mIn = new MemoryStream(eStr);
            MemoryStream mOut = new MemoryStream();
            byte[] byIn = new byte[100];

            long lenProcessed = 0;
            long len = mIn.Length;

            int nReadLen;

            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.None;
            CryptoStream csDecrypt = new CryptoStream(mOut, des.CreateDecryptor(System.Text.Encoding.ASCII.GetBytes(useKey), null), CryptoStreamMode.Write);

            while(lenProcessed < len) {
                nReadLen = mIn.Read(byIn,0,100);
                csDecrypt.Write(byIn,0,nReadLen);
                lenProcessed += nReadLen;
            }

            csDecrypt.Close();

            string clear = "";
            original = mOut.ToArray();
            for (i=0;i<original.Length;i++) {
                clear = clear + Convert.ToChar(original[i]);
            }

            return clear;
        }

        /// <summary>
        /// A console test harness. Console.Read takes only the first character typed. Option 4
        /// works although the menu does not list it, and any other key runs the default round trip.
        /// </summary>
        public static void Main() {
            Console.WriteLine("Please Select:");
            Console.WriteLine("   1) default encryption test");
            Console.WriteLine("   2) encrypt string");
            Console.WriteLine("   3) decrypt string");
            Console.WriteLine("   5) stream test");
            int ch = Console.Read();
            switch ((char)ch) {
                case '5': {
                        // This text is 44 bytes, which EncryptStream pads to 48. DecryptStream
                        // strips the padding again, so the printed line matches the input exactly.
                        string testString = "The quick Brown Fox jumps over the lazy dogs";
                        MemoryStream mBefore = new MemoryStream(System.Text.Encoding.ASCII.GetBytes(testString));
                        MemoryStream mEncrypted;
                        MemoryStream mAfter;

                        DownloadServer ds = new DownloadServer();
                        mEncrypted = ds.EncryptStream(mBefore, "CHANGEME");
                        mAfter = ds.DecryptStream(mEncrypted, "CHANGEME");

                        Console.WriteLine(System.Text.Encoding.ASCII.GetString(mAfter.ToArray()));
                    }
                    break;
                case '4': {
                        string testString = "8:YOUR_FTP_PASSWORD";
                        string testKey = "CHANGEME";
                        DownloadServer ds = new DownloadServer();

                        Console.WriteLine(ds.EncryptString(testString, testKey));
                    }
                    break;
                case '3': {
                        Console.WriteLine("Decrypt String - please enter your string of colon separated hex characters");
                        string read = Console.ReadLine();

                        Console.WriteLine("Enter the key to use");
                        string readKey = Console.ReadLine();
                        DownloadServer ds = new DownloadServer();

                        Console.WriteLine(ds.DecryptString(read, readKey));
                    }
                    break;
                case '2': {
                        Console.WriteLine("Encrypt string - please enter your string");
                        string read = Console.ReadLine();

                        Console.WriteLine("Enter the key to use");
                        string readKey = Console.ReadLine();
                        DownloadServer ds = new DownloadServer();

                        Console.WriteLine(ds.EncryptString(read, readKey));
                    }
                    break;
                default:
                    // Round-trips through the hex string methods, so the second printed line ends
                    // with the padding characters that DecryptString keeps.
                    string toEncrypt = "I'm a Uemi, I'm a Uemi; Tiggy tiggy tig, tig, tig, tig";
                    string encryptKey = "12345678";

                    DownloadServer ex = new DownloadServer();
                    string encrypted = ex.EncryptString(toEncrypt, encryptKey);
                    Console.WriteLine(encrypted);
                    string original = ex.DecryptString(encrypted, encryptKey);
                    Console.WriteLine("");
                    Console.WriteLine(original);
                    break;
            }
        }
    }
}
