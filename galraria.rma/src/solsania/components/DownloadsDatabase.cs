/*
 * Wraps stored procedures for releases, upload records, KPI files, download logs and upload
 * leases, on top of the UserDatabase base class. Most database methods follow one order: they put
 * a fresh command into the inherited Command, add parameters to a stored-procedure builder, let
 * Generate bind the builder to the command, and then run it. List methods open a transaction, fill
 * an in-memory DataSet, rename its first table and commit. Lookup methods return an open
 * IDataReader that the caller must read and close. Write methods catch exceptions and either
 * report failure as -1, false, null or a message string, or ignore it. The cookie and
 * configuration members make no database call and read the static myLic instead.
 */
using System;
using System.Data;
using System.Collections;
using System.CodeDom;
using System.IO;

using CalsaVia.Interfaces;
using CalsaVia.Common;

using System.Web;

namespace solsania.components
{
    /// <summary>
    /// The database methods below replace the inherited Command before they build a call, so each
    /// call on one instance works with its own fresh command object. Connection is shared by every
    /// method of the instance.
    /// </summary>
    public class DownloadsDatabase : UserDatabase
    {
        #region constructors
        /// <summary>
        /// All connection setup comes from the base constructor; this class adds no fields of its
        /// own.
        /// </summary>
        public DownloadsDatabase()
            : base()  {}

        #endregion constructors

        #region Releases

        public System.Data.DataSet GetReleases(LoggedInDetails login, string releaseString, string classification)
        {
            // Shortest form: category and subcategory are passed as null, and the full overload
            // turns each null into an empty string. Permission data is not requested.
            return GetReleases(login, releaseString, classification, null, null, false);
        }

        /// <summary>
        /// Same three filters, plus a flag that the full overload sends to the procedure as 1 or 0.
        /// </summary>
        public System.Data.DataSet GetReleases(LoggedInDetails login, string releaseString, string classification, bool includePermissions)
        {
            return GetReleases(login, releaseString, classification, null, null, includePermissions);
        }

        /// <summary>
        /// Adds a category filter; subcategory stays null and becomes "" in the full overload.
        /// </summary>
        public System.Data.DataSet GetReleases(LoggedInDetails login, string releaseString, string classification, string category)
        {
            return GetReleases(login, releaseString, classification, category, null, false);
        }

        public System.Data.DataSet GetReleases(LoggedInDetails login, string releaseString, string classification, string category, bool includePermissions)
        {
            return GetReleases(login, releaseString, classification, category, null, includePermissions);
        }

        /// <summary>
        /// Filters by both category and subcategory without asking for permission data.
        /// </summary>
        public System.Data.DataSet GetReleases(LoggedInDetails login, string releaseString, string classification, string category, string subCategory)
        {
            return GetReleases(login, releaseString, classification, category, subCategory, false);
        }
        
        /// <summary>
        /// Full form that every other GetReleases overload ends in. Each null text filter is sent
        /// as an empty string and the flag as 1 or 0. For example, GetReleases(login, "2.1", null)
        /// sends RELEASE_STRING "2.1", CLASSIFICATION "", CATEGORY "", SUBCATEGORY "" and
        /// INCLUDE_PERMISSIONS 0. The method expects the procedure to return at least one result
        /// set, because it renames Tables[0].
        /// </summary>
        public System.Data.DataSet GetReleases(LoggedInDetails login, string releaseString, string classification, string category, string subCategory, bool includePermissions)
        {
            Command = Connection.CreateCommand();
            // The transaction is begun on the shared connection and committed only after Fill has
            // copied every row into memory.
            IDbTransaction transaction = Connection.BeginTransaction();

            // The order used throughout this class is: create the builder, add every parameter,
            // call Generate with the execute mode and Command, then execute.
            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_GET_RELEASE_LIST");
            sp.AddINParameter("RELEASE_STRING", DbType.String).Value = releaseString == null ? "" : releaseString;
            sp.AddINParameter("CLASSIFICATION", DbType.String).Value = classification == null ? "" : classification;
            sp.AddINParameter("CATEGORY", DbType.String).Value = category == null ? "" : category;
            sp.AddINParameter("SUBCATEGORY", DbType.String).Value = subCategory == null ? "" : subCategory;
            sp.AddINParameter("INCLUDE_PERMISSIONS", DbType.Int32).Value = (includePermissions ? 1 : 0);

            // ExecuteReader mode is used because the adapter below reads a result set from
            // Command.
            sp.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);
            DataSet result = new DataSet("RELEASES");
            // Fill runs Command and copies the rows into the data set, so the returned data stays
            // usable after the commit.
            adapter.Fill(result);
            // Renaming the first table lets callers find it as RELEASES instead of the default
            // name Fill gives it.
            result.Tables[0].TableName = "RELEASES";
            transaction.Commit();
            return result;
        }

        #endregion Releases

        #region KPIs


        public System.Data.DataSet GetKeyPerformanceIndicators(LoggedInDetails login)
        {
            // Passes 0 as the KPI id; how 0 is treated is decided inside SDS_KPI_LIST.
            return GetKeyPerformanceIndicators(login, 0);
        }

        /// <summary>
        /// Uses the same fill-and-commit steps as GetReleases, with a single IdField parameter. The
        /// result table is renamed KPI.
        /// </summary>
        public System.Data.DataSet GetKeyPerformanceIndicators(LoggedInDetails login, int kpiId)
        {
            Command = Connection.CreateCommand();
            IDbTransaction transaction = Connection.BeginTransaction();

            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_KPI_LIST");
            sp.AddINParameter("IdField", DbType.Int32).Value = kpiId;

            sp.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);
            DataSet result = new DataSet("KPI");
            adapter.Fill(result);
            result.Tables[0].TableName = "KPI";
            transaction.Commit();
            return result;

        }

        /// <summary>
        /// Runs the same SDS_KPI_LIST call as GetKeyPerformanceIndicators, but with no transaction,
        /// and returns the live reader instead of a filled DataSet. The caller owns the reader and
        /// should close it when finished.
        /// </summary>
        public IDataReader GetKeyPerformanceIndicatorsInfo(LoggedInDetails login, int kpiId)
        {
            Command = Connection.CreateCommand();

            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_KPI_LIST");
            sp.AddINParameter("IdField", DbType.Int32).Value = kpiId;

            sp.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);
            // ExecuteReader is called directly on Command, so rows are streamed rather than
            // buffered as in the DataSet methods.
            return Command.ExecuteReader();


        }

        #endregion

        #region WebDocuments

        /// <summary>
        /// Finds a web document by user name, password and release id rather than by a
        /// LoggedInDetails, so it uses the builder overload that takes no login. Both text
        /// parameters are declared with size 100. The open reader is handed back for the caller to
        /// consume and close.
        /// </summary>
        public System.Data.IDataReader GetWebDocumentInfo(string username, string password, int releaseId)
        {
            Command = Connection.CreateCommand();

            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder("SDS_GET_WEB_DOCUMENT");
            sp.AddINParameter("USERNAME", DbType.String, 100).Value = username;
            sp.AddINParameter("PASSWORD", DbType.String, 100).Value = password;
            // Release id is the only numeric key; the credentials above are the other two inputs.
            sp.AddINParameter("RELEASE_ID", DbType.Int32).Value = releaseId;
            sp.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);
            return Command.ExecuteReader();
        }

        #endregion WebDocuments

        /// <summary>
        /// Looks up one release by id through SDS_GET_RELEASE and returns an open reader without a
        /// transaction. Exceptions from the call reach the caller, unlike the three-argument
        /// overload below.
        /// </summary>
        public System.Data.IDataReader GetReleaseInfo(LoggedInDetails login, int releaseId)
        {

            // create the database command
            Command = Connection.CreateCommand();

            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_GET_RELEASE");
            sp.AddINParameter("RELEASE_ID", DbType.Int32).Value = releaseId;
            sp.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);
            return Command.ExecuteReader();
        }


        /// <summary>
        /// Retrieves a IDataReader containing the content of a single release file.
        /// </summary>
        /// <param name="myDetails"></param>
        /// <param name="releaseId"></param>
        /// <param name="infoId"></param>
        /// <returns></returns>
        public System.Data.IDataReader GetReleaseInfo(LoggedInDetails myDetails, int releaseId, int infoId)
        {
            // Any exception while building or running the command becomes a null return, so
            // callers must test for null before reading.
            try
            {

                // create the database command
                Command = Connection.CreateCommand();

                // Built without the login overload; the caller's client and person ids are passed
                // as explicit parameters taken from myDetails.
                IStoredProcedureBuilder procedure = CreateStoredProcedureBuilder("SDS_PROC_GET_SINGLE_RELEASE_FILE");

                IDataParameter login_client_id = procedure.AddINParameter("LoginClientId", DbType.Int32);

                login_client_id.Value = myDetails.ClientId;
                // Each parameter is also added to Command.Parameters directly, before Generate is
                // called with the same command.
                Command.Parameters.Add(login_client_id);

                IDataParameter login_person_id = procedure.AddINParameter("LoginPersonid", DbType.Int32);
                login_person_id.Value = myDetails.PersonId;
                Command.Parameters.Add(login_person_id);

                // for the release ID
                IDataParameter releaseIdProxy = procedure.AddINParameter("argReleaseId", DbType.Int32);
                releaseIdProxy.Value = releaseId;
                Command.Parameters.Add(releaseIdProxy);

                // for the info id
                IDataParameter dataIdProxy = procedure.AddINParameter("argInfoId", DbType.Int32);
                dataIdProxy.Value = infoId;
                Command.Parameters.Add(dataIdProxy);

                // generate the procedure to fetch the single file
                procedure.Generate(ExecuteMode.ExecuteReader, Command);

                // finally return a data reader as the deliverable                
                return Command.ExecuteReader();

            }
            // if the error occurs above, just return null
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a three-table permissions view from the full customer list. Organization holds
        /// one row per client. Every client site is placed in Allowed or Denied, depending on
        /// whether allowedLookup contains that site's id.
        /// </summary>
        public System.Data.DataSet GetReleasePermissions(LoggedInDetails login, int client, IList allowedLookup)
        {
            // Uses the base class BeginTransaction rather than Connection.BeginTransaction, and
            // commits after the reader is closed.
            IDbTransaction transaction = this.BeginTransaction();

            // GetCustomerList is called with 0, and the four ordinals are looked up once so that
            // each row in the loop is read by position.
            IDataReader r = this.GetCustomerList(login, 0);
            int custId = r.GetOrdinal("CLIENT_ID");
            int custName = r.GetOrdinal("CLIENT_NAME");
            int custSiteId = r.GetOrdinal("SITE_ID");
            int custSiteName = r.GetOrdinal("SITE_NAME");

            DataSet results = new DataSet("Permissions");
            DataTable organization = results.Tables.Add("Organization");

            // CLIENT_ID is made the primary key of Organization; LoadDataRow relies on that key to
            // find a row that already exists.
            DataColumn c = new DataColumn("CLIENT_ID", typeof(int));
            DataColumn[] keys = new DataColumn[1];
            organization.Columns.Add(c);
            keys[0] = c;
            organization.PrimaryKey = keys;

            organization.Columns.Add("CLIENT_NAME", typeof(string));

            // Allowed and Denied share the same three columns, so a site row can be moved between
            // them by the lookup test alone.
            DataTable allowed = results.Tables.Add("Allowed");
            allowed.Columns.Add("CLIENT_ID", typeof(int));
            allowed.Columns.Add("SITE_ID", typeof(int));
            allowed.Columns.Add("SITE_NAME", typeof(string));

            DataTable denied = results.Tables.Add("Denied");
            denied.Columns.Add("CLIENT_ID", typeof(int));
            denied.Columns.Add("SITE_ID", typeof(int));
            denied.Columns.Add("SITE_NAME", typeof(string));

            while (r.Read())
            {
                object[] client_org = new object[2];
                // The site id is read before the client fields; a NULL SITE_ID makes GetInt32
                // throw, which ends the whole method.
                int site = r.GetInt32(custSiteId);
                try
                {
                    client_org[0] = r.GetInt32(custId);
                    client_org[1] = r.GetString(custName);
                    // With the key set, LoadDataRow updates the row of a client already seen
                    // instead of adding another. A client with three sites therefore gives one
                    // Organization row but three Allowed or Denied rows. The true argument accepts
                    // the change at once.
                    organization.LoadDataRow(client_org, true);
                }
                catch (Exception)
                {
                    throw;
                }

                DataRow row = null;
                // The lookup compares text: if allowedLookup holds "12", site 12 goes to Allowed.
                // If it held the integer 12 instead, Contains would fail and site 12 would go to
                // Denied.
                if (allowedLookup.Contains(Convert.ToString(site)))
                {
                    row = allowed.NewRow();
                    // The client id comes from the array filled above rather than being read again
                    // from the reader.
                    row["CLIENT_ID"] = Convert.ToInt32(client_org[0]);
                    row["SITE_ID"] = site;
                    row["SITE_NAME"] = r.GetString(custSiteName);
                    allowed.Rows.Add(row);
                }
                else
                {
                    row = denied.NewRow();
                    row["CLIENT_ID"] = Convert.ToInt32(client_org[0]);
                    row["SITE_ID"] = site;
                    row["SITE_NAME"] = r.GetString(custSiteName);
                    denied.Rows.Add(row);
                }
            }
            // The reader is closed before the transaction is committed and the tables are
            // returned.
            r.Close();

            transaction.Commit();
            return results;
        }


        // determine if a release exists already
        public bool DoesReleaseExist(LoggedInDetails login, string releaseString, string classification)
        {
            // Reads the answer from the RESULT output parameter: any nonzero value means the
            // release exists, so RESULT 1 or 2 both give true and 0 gives false. Any exception
            // also gives false, so a check that could not run looks the same as a release that
            // does not exist.
            try
            {
                // create a db command
                Command = Connection.CreateCommand();

                // build stored procedure to test passced release parameter

                IStoredProcedureBuilder stored_procedure = CreateStoredProcedureBuilder(login, "SDS_CHECK_RELEASE_STRING");
                IDataParameter release_string = stored_procedure.AddINParameter("RELEASE_STRING", DbType.String);
                release_string.Value = releaseString;

                IDataParameter release_classification = stored_procedure.AddINParameter("CLASSIFICATION", DbType.String);
                release_classification.Value = classification;

                // The output parameter is declared before Generate and read back only after
                // ExecuteNonQuery has run.
                IDataParameter outval = stored_procedure.AddOUTParameter("RESULT", DbType.Int32);

                // execute the command
                stored_procedure.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();

                // grab the retuls buffer from the Outval
                return !(Convert.ToInt32(outval.Value) == 0);

            }
            catch (Exception)
            {
            }
            return false;
        }

        public int InsertReleaseInformation(LoggedInDetails login, UploadElementDescriptor desc)
        {
            // Forwards with DateTime.MinValue for both dates.
            return InsertReleaseInformation(login, desc, DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>
        /// Inserts one upload record through SDS_INSERT_UPLOAD and returns the new id from
        /// NEW_RELEASE_ID. It returns -1 when the PERMISSIONS duplicate check refuses the insert,
        /// when the builder's ErrorCode is nonzero, or when any exception is thrown.
        /// </summary>
        public int InsertReleaseInformation(LoggedInDetails login, UploadElementDescriptor desc, DateTime created, DateTime modified)
        {
            // Overloads are chosen from the declared type at compile time. This runtime check
            // sends a descriptor declared as UploadElementDescriptor, but really of the aux-info
            // subtype, to the aux overload. Without it, the three aux fields would not be sent.
            if (desc is UploadElementDescriptorWithAuxInfo)
            {
                return InsertReleaseInformation(login, desc as UploadElementDescriptorWithAuxInfo, created, modified);
            }
            // initialize to failure
            int iret = -1;

            // invoke our new method doesReleaseExist
            // if our retvalue is TRUE, we don't allow the insert - return "-1" as the insert didn't happen
            if ((desc.subCategory == "PERMISSIONS") && (DoesReleaseExist(login, desc.releaseString, desc.classification)))
            {
                // The comparison with "PERMISSIONS" is exact and case-sensitive, so only that
                // subcategory is checked for duplicates. Any other subcategory is inserted even
                // when the release already exists.
                return iret;
            }


            // all other pre-reqs are met, we can carry on
            try
            {

                Command = Connection.CreateCommand();

                IStoredProcedureBuilder mystoredprocbuilder = CreateStoredProcedureBuilder(login, "SDS_INSERT_UPLOAD");
                IDataParameter release_string = mystoredprocbuilder.AddINParameter("RELEASE_STRING", DbType.String);
                release_string.Value = desc.releaseString;
                IDataParameter classification = mystoredprocbuilder.AddINParameter("CLASSIFICATION", DbType.String);
                classification.Value = desc.classification;
                IDataParameter category = mystoredprocbuilder.AddINParameter("CATEGORY", DbType.String);
                category.Value = desc.category;
                IDataParameter sub_category = mystoredprocbuilder.AddINParameter("SUB_CATEGORY", DbType.String);
                sub_category.Value = desc.subCategory;
                IDataParameter name = mystoredprocbuilder.AddINParameter("NAME", DbType.String);
                name.Value = desc.name;
                IDataParameter title = mystoredprocbuilder.AddINParameter("TITLE", DbType.String);
                title.Value = desc.title;
                IDataParameter subject = mystoredprocbuilder.AddINParameter("SUBJECT", DbType.String);
                subject.Value = desc.subject;
                IDataParameter summary = mystoredprocbuilder.AddINParameter("SUMMARY", DbType.String);
                summary.Value = desc.summary;
                IDataParameter status = mystoredprocbuilder.AddINParameter("STATUS", DbType.String);
                status.Value = desc.status;
                IDataParameter permissions = mystoredprocbuilder.AddINParameter("PERMISSIONS", DbType.String);
                permissions.Value = desc.permissions;
                // path collects the remote folders, each followed by a slash. For example,
                // RemotePath {"tools","v2"} gives "tools/v2/". It stays "" when there is no file
                // name or no RemotePath.
                string path = "";
                // FILE_NAME is added exactly once on every branch, and a missing file name is sent
                // as the literal "none".
                if (desc.fileName == null)
                {
                    IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                    file_name.Value = "none";
                }
                else
                {
                    if (desc.RemotePath == null)
                    {
                        IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                        file_name.Value = desc.fileName;
                    }
                    else
                    {
                        IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                        file_name.Value = desc.fileName;
                        foreach (string part in desc.RemotePath)
                        {
                            path += part + "/";
                        }
                    }
                }
                // The remaining plain fields are passed through unchanged; only the date and the
                // path get special handling below.
                IDataParameter file_type = mystoredprocbuilder.AddINParameter("FILE_TYPE", DbType.String);
                file_type.Value = desc.fileType;
                IDataParameter file_size = mystoredprocbuilder.AddINParameter("FILE_SIZE", DbType.Int32);
                file_size.Value = desc.fileSize;
                IDataParameter errors = mystoredprocbuilder.AddINParameter("ERRORS", DbType.String);
                errors.Value = desc.errors;
                // DateTime.MinValue marks a missing release date, and it is sent as null on the
                // nullable parameter.
                IDataParameter rel_date = mystoredprocbuilder.AddINParameterNullable("RELEASE_DATE", DbType.DateTime);
                if (desc.releaseDate == DateTime.MinValue)
                {
                    rel_date.Value = null;
                }
                else
                {
                    rel_date.Value = desc.releaseDate;
                }
                IDataParameter file_path = mystoredprocbuilder.AddINParameterNullable("FILE_PATH", DbType.String);
                // An empty path is sent as null rather than "", which also covers a RemotePath
                // with no elements.
                file_path.Value = path == "" ? null : path;
                IDataParameter new_releaseId = mystoredprocbuilder.AddOUTParameter("NEW_RELEASE_ID", DbType.Int32);
                // The output parameter is seeded with 0 before the call, and its value is read
                // after ExecuteNonQuery.
                new_releaseId.Value = 0;

                mystoredprocbuilder.Generate(ExecuteMode.ExecuteNonQuery, Command);

                // execute it
                Command.ExecuteNonQuery();

                // The id is converted before ErrorCode is checked, but a nonzero ErrorCode still
                // discards it and returns -1. A conversion failure lands in the catch and also
                // returns -1.
                iret = Convert.ToInt32(new_releaseId.Value);
                if (mystoredprocbuilder.ErrorCode != 0)
                {
                    return -1;
                }

                return (iret);
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Uses the same steps and return values as the plain insert, but calls
        /// SDS_INSERT_UPLOAD_WITH_AUXINFO. The three aux-info strings are added as nullable
        /// parameters after FILE_PATH.
        /// </summary>
        public int InsertReleaseInformation(LoggedInDetails login, UploadElementDescriptorWithAuxInfo desc, DateTime created, DateTime modified)
        {
            // initialize to failure
            int iret = -1;

            // invoke our new method doesReleaseExist
            // if our retvalue is TRUE, we don't allow the insert - return "-1" as the insert didn't happen
            if ((desc.subCategory == "PERMISSIONS") && (DoesReleaseExist(login, desc.releaseString, desc.classification)))
            {
                // Same exact-match PERMISSIONS duplicate check as the plain overload.
                return iret;
            }


            // all other pre-reqs are met, we can carry on
            try
            {

                Command = Connection.CreateCommand();

                IStoredProcedureBuilder mystoredprocbuilder = CreateStoredProcedureBuilder(login, "SDS_INSERT_UPLOAD_WITH_AUXINFO");
                IDataParameter release_string = mystoredprocbuilder.AddINParameter("RELEASE_STRING", DbType.String);
                release_string.Value = desc.releaseString;
                IDataParameter classification = mystoredprocbuilder.AddINParameter("CLASSIFICATION", DbType.String);
                classification.Value = desc.classification;
                IDataParameter category = mystoredprocbuilder.AddINParameter("CATEGORY", DbType.String);
                category.Value = desc.category;
                IDataParameter sub_category = mystoredprocbuilder.AddINParameter("SUB_CATEGORY", DbType.String);
                sub_category.Value = desc.subCategory;
                IDataParameter name = mystoredprocbuilder.AddINParameter("NAME", DbType.String);
                name.Value = desc.name;
                IDataParameter title = mystoredprocbuilder.AddINParameter("TITLE", DbType.String);
                title.Value = desc.title;
                IDataParameter subject = mystoredprocbuilder.AddINParameter("SUBJECT", DbType.String);
                subject.Value = desc.subject;
                IDataParameter summary = mystoredprocbuilder.AddINParameter("SUMMARY", DbType.String);
                summary.Value = desc.summary;
                IDataParameter status = mystoredprocbuilder.AddINParameter("STATUS", DbType.String);
                status.Value = desc.status;
                IDataParameter permissions = mystoredprocbuilder.AddINParameter("PERMISSIONS", DbType.String);
                permissions.Value = desc.permissions;
                // Path and file-name handling match the plain overload: "none" when there is no
                // file name, and the RemotePath folders each followed by a slash.
                string path = "";
                if (desc.fileName == null)
                {
                    IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                    file_name.Value = "none";
                }
                else
                {
                    if (desc.RemotePath == null)
                    {
                        IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                        file_name.Value = desc.fileName;
                    }
                    else
                    {
                        IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                        file_name.Value = desc.fileName;
                        foreach (string part in desc.RemotePath)
                        {
                            path += part + "/";
                        }
                    }
                }
                IDataParameter file_type = mystoredprocbuilder.AddINParameter("FILE_TYPE", DbType.String);
                file_type.Value = desc.fileType;
                IDataParameter file_size = mystoredprocbuilder.AddINParameter("FILE_SIZE", DbType.Int32);
                file_size.Value = desc.fileSize;
                IDataParameter errors = mystoredprocbuilder.AddINParameter("ERRORS", DbType.String);
                errors.Value = desc.errors;
                IDataParameter rel_date = mystoredprocbuilder.AddINParameterNullable("RELEASE_DATE", DbType.DateTime);
                if (desc.releaseDate == DateTime.MinValue)
                {
                    rel_date.Value = null;
                }
                else
                {
                    rel_date.Value = desc.releaseDate;
                }
                IDataParameter file_path = mystoredprocbuilder.AddINParameterNullable("FILE_PATH", DbType.String);
                file_path.Value = path == "" ? null : path;

                // Aux values are passed through as they are, without the MinValue or empty-string
                // checks used for the date and path.
                IDataParameter auxinfo1 = mystoredprocbuilder.AddINParameterNullable("AUX_INFO_1", DbType.String);
                auxinfo1.Value = desc.auxInfo1;
                IDataParameter auxinfo2 = mystoredprocbuilder.AddINParameterNullable("AUX_INFO_2", DbType.String);
                auxinfo2.Value = desc.auxInfo2;
                IDataParameter auxinfo3 = mystoredprocbuilder.AddINParameterNullable("AUX_INFO_3", DbType.String);
                auxinfo3.Value = desc.auxInfo3;

                IDataParameter new_releaseId = mystoredprocbuilder.AddOUTParameter("NEW_RELEASE_ID", DbType.Int32);
                new_releaseId.Value = 0;

                mystoredprocbuilder.Generate(ExecuteMode.ExecuteNonQuery, Command);

                // execute it
                Command.ExecuteNonQuery();

                // As in the plain overload, a nonzero ErrorCode overrides the returned id with -1.
                iret = Convert.ToInt32(new_releaseId.Value);
                if (mystoredprocbuilder.ErrorCode != 0)
                {
                    return -1;
                }

                return (iret);
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        public void MarkReleaseDeletedStatus(LoggedInDetails login, string releaseString, string classification, ReleaseDeletedStatus status)
        {
            // A null or empty release string or classification returns at once, without a database
            // call. Any exception from the call is swallowed, so the caller gets no sign of
            // success or failure.
            if (releaseString == null || classification == null || releaseString.Length == 0 || classification.Length == 0)
            {
                return;
            }

            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_UPDATE_UPLOAD_NODE_DATA");
                IDataParameter p = sp.AddINParameter("NODE", DbType.String);
                p.Value = releaseString;

                IDataParameter q = sp.AddINParameter("CLASSIFICATION", DbType.String);
                q.Value = classification;

                IDataParameter r = sp.AddINParameter("STATUS", DbType.String);
                // ToString gives the name of the enum member, so renaming a ReleaseDeletedStatus
                // member changes the text the procedure receives.
                r.Value = status.ToString();

                sp.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
            }
            catch (System.Exception)
            {
                // just eat it
            }
        }

        public void LogDownloadMade(LoggedInDetails login, int downloadId)
        {
            // Records one download for the logged-in user through SDS_LOG_DOWNLOAD_ENTRY. The
            // whole body is inside the try, so the method does not throw when the database call
            // fails.
            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_LOG_DOWNLOAD_ENTRY");

                IDataParameter p = sp.AddINParameter("UPLOAD_DOWNLOAD_ID", DbType.Int32);
                p.Value = downloadId;

                sp.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
            }
            catch (System.Exception)
            {
                // just eat it
            }

        }

        /// <summary>
        /// Log download for license agreed page - direct downlod without logging in mode
        /// </summary>
        /// <param name="downloadId"></param>
        public void LogDownloadMade(int downloadId)
        {
            // Uses the builder overload that takes no login, so the identity parameters are filled
            // in here: every id is 0, and USERAUTH is the fixed text ANONYMOUS with size 10. As in
            // the logged-in overload, any exception is swallowed.
            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder sp = CreateStoredProcedureBuilder("SDS_LOG_DOWNLOAD_ENTRY");

                sp.AddINParameter("AGENT_ID", DbType.Int32).Value = 0;
                sp.AddINParameter("LOGIN_CLIENT_ID", DbType.Int32).Value = 0;
                sp.AddINParameter("LOGIN_SITE_ID", DbType.Int32).Value = 0;
                sp.AddINParameter("LOGIN_PERSON_ID", DbType.Int32).Value = 0;
                sp.AddINParameter("USERAUTH", DbType.String, 10).Value = "ANONYMOUS";

                IDataParameter p = sp.AddINParameter("UPLOAD_DOWNLOAD_ID", DbType.Int32);
                p.Value = downloadId;

                sp.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
            }
            catch (System.Exception)
            {
                // just eat it
            }

        }

        public System.Data.DataSet GetDownloadLog(LoggedInDetails login)
        {
            // Passes 0 as the download id; what 0 selects is decided by SDS_LIST_DOWNLOAD_LOG.
            return GetDownloadLog(login, 0);
        }

        public System.Data.DataSet GetDownloadLog(LoggedInDetails login, int downloadId)
        {
            // Uses the same fill-and-commit steps as GetReleases, and renames the first result
            // table DOWNLOADED.
            Command = Connection.CreateCommand();
            IDbTransaction transaction = Connection.BeginTransaction();

            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_LIST_DOWNLOAD_LOG");
            IDataParameter p = sp.AddINParameter("DOWNLOAD_ID", DbType.Int32);
            p.Value = downloadId;

            sp.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);
            DataSet result = new DataSet("DOWNLOADED");
            adapter.Fill(result);
            result.Tables[0].TableName = "DOWNLOADED";
            transaction.Commit();
            return result;
        }


        #region update release data

        // update information relating to a current release
        public bool UpdateReleaseInformation(LoggedInDetails login, int releaseID, UploadElementDescriptor desc)
        {

            // Updates the record with releaseID through SDS_UPDATE_UPLOAD. Success means only that
            // no exception was thrown; ErrorCode is not read here, unlike in the inserts.
            try
            {

                Command = Connection.CreateCommand();

                IStoredProcedureBuilder mystoredprocbuilder = CreateStoredProcedureBuilder(login, "SDS_UPDATE_UPLOAD");
                IDataParameter release_Id = mystoredprocbuilder.AddINParameter("RELEASE_ID", DbType.Int32);
                release_Id.Value = releaseID;
                IDataParameter release_string = mystoredprocbuilder.AddINParameter("RELEASE_STRING", DbType.String);
                release_string.Value = desc.releaseString;
                IDataParameter classification = mystoredprocbuilder.AddINParameter("CLASSIFICATION", DbType.String);
                classification.Value = desc.classification;
                IDataParameter category = mystoredprocbuilder.AddINParameter("CATEGORY", DbType.String);
                category.Value = desc.category;
                IDataParameter sub_category = mystoredprocbuilder.AddINParameter("SUB_CATEGORY", DbType.String);
                sub_category.Value = desc.subCategory;
                IDataParameter name = mystoredprocbuilder.AddINParameter("NAME", DbType.String);
                // Null name and title become empty strings, while subject, summary and the other
                // text fields are passed as they are.
                name.Value = (desc.name != null ? desc.name : "");
                IDataParameter title = mystoredprocbuilder.AddINParameter("TITLE", DbType.String);
                title.Value = (desc.title != null ? desc.title : "");
                IDataParameter subject = mystoredprocbuilder.AddINParameter("SUBJECT", DbType.String);
                subject.Value = desc.subject;
                IDataParameter summary = mystoredprocbuilder.AddINParameter("SUMMARY", DbType.String);
                summary.Value = desc.summary;
                IDataParameter status = mystoredprocbuilder.AddINParameter("STATUS", DbType.String);
                status.Value = desc.status;
                IDataParameter permissions = mystoredprocbuilder.AddINParameter("PERMISSIONS", DbType.String);
                permissions.Value = desc.permissions;
                // path and filename should never be nulll
                if (desc.RemotePath == null || desc.fileName == null)
                {
                    IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                    // If either RemotePath or fileName is null, FILE_NAME is sent as the literal
                    // "*".
                    file_name.Value = "*";
                }
                else
                {
                    IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                    // FILE_NAME carries the whole relative path with no trailing slash: RemotePath
                    // {"tools","v2"} and fileName "a.zip" give "tools/v2/a.zip". The inserts send
                    // the folders separately as FILE_PATH, and this update sends no FILE_PATH at
                    // all.
                    file_name.Value = string.Join("/", desc.RemotePath) + "/" + desc.fileName;
                }
                IDataParameter file_type = mystoredprocbuilder.AddINParameter("FILE_TYPE", DbType.String);
                file_type.Value = desc.fileType;
                IDataParameter file_size = mystoredprocbuilder.AddINParameter("FILE_SIZE", DbType.Int32);
                file_size.Value = (desc.fileSize != 0 ? desc.fileSize : 0);
                // ERRORS uses the nullable form here, unlike in the insert methods.
                IDataParameter errors = mystoredprocbuilder.AddINParameterNullable("ERRORS", DbType.String);
                errors.Value = desc.errors;
                IDataParameter release_date = mystoredprocbuilder.AddINParameterNullable("RELEASE_DATE", DbType.DateTime);
                if (desc.releaseDate == DateTime.MinValue)
                {
                    // A missing date is sent as DBNull.Value here, whereas the inserts assign
                    // null.
                    release_date.Value = DBNull.Value;
                }
                else
                {
                    release_date.Value = desc.releaseDate;
                }

                mystoredprocbuilder.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Aux-info variant with the same field rules and true/false result as the plain update. It
        /// calls SDS_UPDATE_UPLOAD_WITH_AUXINFO and adds the three aux strings at the end. There is
        /// no runtime type redirect, so which update runs depends on the declared type of desc.
        /// </summary>
        public bool UpdateReleaseInformation(LoggedInDetails login, int releaseID, UploadElementDescriptorWithAuxInfo desc)
        {

            try
            {

                Command = Connection.CreateCommand();

                IStoredProcedureBuilder mystoredprocbuilder = CreateStoredProcedureBuilder(login, "SDS_UPDATE_UPLOAD_WITH_AUXINFO");
                IDataParameter release_Id = mystoredprocbuilder.AddINParameter("RELEASE_ID", DbType.Int32);
                release_Id.Value = releaseID;
                IDataParameter release_string = mystoredprocbuilder.AddINParameter("RELEASE_STRING", DbType.String);
                release_string.Value = desc.releaseString;
                IDataParameter classification = mystoredprocbuilder.AddINParameter("CLASSIFICATION", DbType.String);
                classification.Value = desc.classification;
                IDataParameter category = mystoredprocbuilder.AddINParameter("CATEGORY", DbType.String);
                category.Value = desc.category;
                IDataParameter sub_category = mystoredprocbuilder.AddINParameter("SUB_CATEGORY", DbType.String);
                sub_category.Value = desc.subCategory;
                IDataParameter name = mystoredprocbuilder.AddINParameter("NAME", DbType.String);
                name.Value = (desc.name != null ? desc.name : "");
                IDataParameter title = mystoredprocbuilder.AddINParameter("TITLE", DbType.String);
                title.Value = (desc.title != null ? desc.title : "");
                IDataParameter subject = mystoredprocbuilder.AddINParameter("SUBJECT", DbType.String);
                subject.Value = desc.subject;
                IDataParameter summary = mystoredprocbuilder.AddINParameter("SUMMARY", DbType.String);
                summary.Value = desc.summary;
                IDataParameter status = mystoredprocbuilder.AddINParameter("STATUS", DbType.String);
                status.Value = desc.status;
                IDataParameter permissions = mystoredprocbuilder.AddINParameter("PERMISSIONS", DbType.String);
                permissions.Value = desc.permissions;
                // path and filename should never be nulll
                if (desc.RemotePath == null || desc.fileName == null)
                {
                    IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                    file_name.Value = "*";
                }
                else
                {
                    IDataParameter file_name = mystoredprocbuilder.AddINParameter("FILE_NAME", DbType.String);
                    // Same "*" fallback and slash-joined path as the plain update.
                    file_name.Value = string.Join("/", desc.RemotePath) + "/" + desc.fileName;
                }
                IDataParameter file_type = mystoredprocbuilder.AddINParameter("FILE_TYPE", DbType.String);
                file_type.Value = desc.fileType;
                IDataParameter file_size = mystoredprocbuilder.AddINParameter("FILE_SIZE", DbType.Int32);
                file_size.Value = (desc.fileSize != 0 ? desc.fileSize : 0);
                IDataParameter errors = mystoredprocbuilder.AddINParameterNullable("ERRORS", DbType.String);
                errors.Value = desc.errors;
                IDataParameter release_date = mystoredprocbuilder.AddINParameterNullable("RELEASE_DATE", DbType.DateTime);
                if (desc.releaseDate == DateTime.MinValue)
                {
                    release_date.Value = DBNull.Value;
                }
                else
                {
                    release_date.Value = desc.releaseDate;
                }

                IDataParameter auxinfo1 = mystoredprocbuilder.AddINParameterNullable("AUX_INFO_1", DbType.String);
                auxinfo1.Value = desc.auxInfo1;
                IDataParameter auxinfo2 = mystoredprocbuilder.AddINParameterNullable("AUX_INFO_2", DbType.String);
                auxinfo2.Value = desc.auxInfo2;
                IDataParameter auxinfo3 = mystoredprocbuilder.AddINParameterNullable("AUX_INFO_3", DbType.String);
                auxinfo3.Value = desc.auxInfo3;

                mystoredprocbuilder.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
        #endregion update release data

        #region KPI

        // post permissions from SDS web ui
        public string PostKpi(LoggedInDetails login, string category, int forClient, int forSite, string token, string permissions)
        {
            // Posts a permissions entry for the given client and site through the eight-argument
            // PostKpi. It sends the token with a fixed octet-stream content type, no file name or
            // data, category PERMISSIONS and the permissions text. Returns null on success or an
            // exception message.
            return PostKpi(forClient, forSite, "application/octet-stream", token, null, null, "PERMISSIONS", permissions);
        }

        // this method is called from a web service call from KPI client
        public string PostKpi(string handle, string fileName, byte[] file, string permissions)
        {
            // Turns the handle into a client and site by looking it up under category PERMISSIONS,
            // then stores the file for them under category kpi. A message string means failure and
            // null means success, so callers must test for null rather than for an empty string.
            DataSet ds = new DataSet();
            // create the database command
            Command = Connection.CreateCommand();
            IDbTransaction transaction = Connection.BeginTransaction();

            // GET_KEY_PERFORMANCE_INDICATORS is built without a login, because the caller is
            // identified only by the handle.
            IStoredProcedureBuilder mystoredprocbuilder = CreateStoredProcedureBuilder("GET_KEY_PERFORMANCE_INDICATORS");
            IDataParameter ptoken = mystoredprocbuilder.AddINParameter("TOKEN", DbType.String);
            ptoken.Value = handle;
            IDataParameter pcat = mystoredprocbuilder.AddINParameter("CATEGORY", DbType.String);
            pcat.Value = "PERMISSIONS";

            mystoredprocbuilder.Generate(ExecuteMode.ExecuteReader, Command);
            IDbDataAdapter adapter = CreateDataAdapter(Command);



            // Fill runs the lookup, and the row count decides the outcome: exactly one matching
            // row is needed to continue.
            adapter.Fill(ds);

            // More than one row means the handle matches several entries, so nothing is stored;
            // two matching rows, for example, give the "in use" message.
            if (ds.Tables[0].Rows.Count > 1)
            {
                transaction.Commit();
                return "This authentication token is in use";
            }
            // No row means the handle is unknown, and the lookup transaction is still committed
            // before returning.
            if (ds.Tables[0].Rows.Count == 0)
            {
                transaction.Commit();
                return "This authentication token does not exist";
            }

            // otherwise we pull out the site/org from the row
            DataRow r = ds.Tables[0].Rows[0];
            // SITE_ID and CLIENT_ID come from the single row. A DBNull in either makes Convert
            // throw, and this method does not catch it.
            int SITE_ID = Convert.ToInt32(r["SITE_ID"]);
            int CLIENT_ID = Convert.ToInt32(r["CLIENT_ID"]);

            // The lookup transaction is committed before the insert, so the insert below runs
            // outside it.
            transaction.Commit();

            return PostKpi(CLIENT_ID, SITE_ID, "application/octet-stream", handle, fileName, file, "kpi", permissions);
        }

        /// <summary>
        /// Stores one KPI record through INSERT_KEY_PERFORMANCE_INDICATOR and returns null on
        /// success, or the exception's Message on failure. It uses a local command instead of the
        /// shared Command.
        /// </summary>
        public string PostKpi(int clientId, int siteId, string contentType, string kpiHandle, string fileName, byte[] rawData, string category, string permissions)
        {
            // this is the database access object
            try
            {
                // A local command leaves the inherited Command as it was for other methods on this
                // instance.
                IDbCommand myCommand = Connection.CreateCommand();
                IStoredProcedureBuilder procedure = CreateStoredProcedureBuilder("INSERT_KEY_PERFORMANCE_INDICATOR");

                IDataParameter mySiteId = procedure.AddINParameter("SiteId", DbType.Int32);
                mySiteId.Value = siteId;
                IDataParameter myClientId = procedure.AddINParameter("ClientId", DbType.Int32);
                myClientId.Value = clientId;
                // Nullable parameters get no value when the matching argument is null; only
                // non-null arguments are assigned.
                IDataParameter b = procedure.AddINParameterNullable("ContentType", DbType.String);
                if (contentType != null)
                {
                    b.Value = contentType;
                }
                // The binary size is the array length, or 0 when rawData is null; a 2048-byte file
                // declares size 2048.
                IDataParameter c = procedure.AddINParameterNullable("File", DbType.Binary, (rawData == null ? 0 : rawData.Length));
                if (rawData != null)
                {
                    c.Value = rawData;
                }
                IDataParameter e = procedure.AddINParameterNullable("Token", DbType.String, 50);
                if (kpiHandle != null)
                {
                    e.Value = kpiHandle;
                }
                IDataParameter f = procedure.AddINParameter("Dated", DbType.DateTime);
                // Dated is the server's local time at the moment of the call, not a value supplied
                // by the caller.
                f.Value = DateTime.Now;
                IDataParameter h = procedure.AddINParameterNullable("Named", DbType.String, 50);
                if (fileName != null)
                {
                    h.Value = fileName;
                }
                IDataParameter k = procedure.AddINParameter("Classification", DbType.String, 50);
                // Classification is always "kpi", whatever category is passed, so the PERMISSIONS
                // entries from the first overload are told apart by Category alone.
                k.Value = "kpi";
                IDataParameter m = procedure.AddINParameterNullable("Category", DbType.String, 50);
                if (category != null)
                {
                    m.Value = category;
                }
                IDataParameter n = procedure.AddINParameterNullable("Permissions", DbType.String, 100);
                if (permissions != null)
                {
                    n.Value = permissions;
                }

                procedure.Generate(ExecuteMode.ExecuteNonQuery, myCommand);
                myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // The message is returned instead of thrown, so both public PostKpi overloads
                // above pass it on to their callers unchanged.
                return e.Message;
            }
            return null;
        }

        #endregion KPI

        /// <summary>
        /// Builds the same three tables as GetReleasePermissions: Organization keyed by CLIENT_ID,
        /// and each site placed in Allowed or Denied by the allowedLookup test. The two methods
        /// share no code, so a change to one has to be copied to the other.
        /// </summary>
        public System.Data.DataSet GetKpiPermissions(LoggedInDetails login, int client, IList allowedLookup)
        {
            IDbTransaction transaction = this.BeginTransaction();

            IDataReader r = this.GetCustomerList(login, 0);
            int custId = r.GetOrdinal("CLIENT_ID");
            int custName = r.GetOrdinal("CLIENT_NAME");
            int custSiteId = r.GetOrdinal("SITE_ID");
            int custSiteName = r.GetOrdinal("SITE_NAME");

            DataSet results = new DataSet("Permissions");
            DataTable organization = results.Tables.Add("Organization");

            DataColumn c = new DataColumn("CLIENT_ID", typeof(int));
            DataColumn[] keys = new DataColumn[1];
            organization.Columns.Add(c);
            keys[0] = c;
            organization.PrimaryKey = keys;

            organization.Columns.Add("CLIENT_NAME", typeof(string));

            DataTable allowed = results.Tables.Add("Allowed");
            allowed.Columns.Add("CLIENT_ID", typeof(int));
            allowed.Columns.Add("SITE_ID", typeof(int));
            allowed.Columns.Add("SITE_NAME", typeof(string));

            DataTable denied = results.Tables.Add("Denied");
            denied.Columns.Add("CLIENT_ID", typeof(int));
            denied.Columns.Add("SITE_ID", typeof(int));
            denied.Columns.Add("SITE_NAME", typeof(string));

            while (r.Read())
            {
                object[] client_org = new object[2];
                int site = r.GetInt32(custSiteId);
                try
                {
                    client_org[0] = r.GetInt32(custId);
                    client_org[1] = r.GetString(custName);
                    organization.LoadDataRow(client_org, true);
                }
                catch (Exception)
                {
                    throw;
                }


                DataRow row = null;
                // As in the release version, the lookup compares text, so allowedLookup must hold
                // site ids as strings.
                if (allowedLookup.Contains(Convert.ToString(site)))
                {
                    row = allowed.NewRow();
                    row["CLIENT_ID"] = Convert.ToInt32(client_org[0]);
                    row["SITE_ID"] = site;
                    row["SITE_NAME"] = r.GetString(custSiteName);
                    allowed.Rows.Add(row);
                }
                else
                {
                    row = denied.NewRow();
                    row["CLIENT_ID"] = Convert.ToInt32(client_org[0]);
                    row["SITE_ID"] = site;
                    row["SITE_NAME"] = r.GetString(custSiteName);
                    denied.Rows.Add(row);
                }
            }
            r.Close();

            transaction.Commit();
            return results;
        }

        #region upload lease
        /// <summary>
        /// Lists the current user's upload leases through SDS_GET_UPLOAD_LEASE with no extra
        /// parameters. It uses the same fill-and-commit steps as the other list methods and renames
        /// the first result table LEASES.
        /// </summary>
        public System.Data.DataSet GetUserUploadLeases(LoggedInDetails login)
        {

            Command = Connection.CreateCommand();
            IDbTransaction transaction = Connection.BeginTransaction();

            IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_GET_UPLOAD_LEASE");
            sp.Generate(ExecuteMode.ExecuteReader, Command);

            IDbDataAdapter adapter = CreateDataAdapter(Command);
            DataSet result = new DataSet("LEASES");
            adapter.Fill(result);
            result.Tables[0].TableName = "LEASES";

            transaction.Commit();
            return result;
        }

        public void DeleteUserUploadLease(LoggedInDetails login)
        {
            // Deletes the current user's upload lease. The whole call is inside the try and any
            // exception is swallowed, so callers cannot tell whether a lease existed.
            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder sp = CreateStoredProcedureBuilder(login, "SDS_DELETE_UPLOAD_LEASE");
                sp.Generate(ExecuteMode.ExecuteNonQuery, Command);
                Command.ExecuteNonQuery();
                // ErrorCode is read but not acted on, so a procedure-reported error is treated
                // like success.
                var i = sp.ErrorCode; // ignore return value
            }
            catch (System.Exception)
            {
                // dropthrough - doesn't matter if we can't delete what doesn't exist
            }
        }

        /// <summary>
        /// Creates a lease for the given release string and classification. Returns 0 on success,
        /// or -1 when ErrorCode is nonzero or any exception is thrown; no id is returned.
        /// </summary>
        public int InsertUserUploadLease(LoggedInDetails login, string releaseString, string classification)
        {
            try
            {
                Command = Connection.CreateCommand();

                IStoredProcedureBuilder mystoredprocbuilder = CreateStoredProcedureBuilder(login, "SDS_INSERT_UPLOAD_LEASE");
                // The text parameters are declared with sizes 100 and 50.
                IDataParameter release_string = mystoredprocbuilder.AddINParameter("RELEASE_STRING", DbType.String, 100);
                release_string.Value = releaseString;
                IDataParameter classif = mystoredprocbuilder.AddINParameter("CLASSIFICATION", DbType.String, 50);
                classif.Value = classification;

                mystoredprocbuilder.Generate(ExecuteMode.ExecuteNonQuery, Command);

                // execute it
                Command.ExecuteNonQuery();

                if (mystoredprocbuilder.ErrorCode != 0)
                {
                    return -1;
                }

                return 0;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        #endregion upload lease

        #region cookies

        public HttpCookie ToCookie(string cookieName, MemoryStream input)
        {
            // Cookie encoding is handed to myLic when it implements the download license
            // interface. Otherwise NotImplementedException is thrown, so callers must expect an
            // exception rather than a null cookie.
            ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
            if (mylic == null)
            {
                throw new NotImplementedException("There is no license for this feature");
            }
            return mylic.ToCookie(cookieName, input);
        }

        public MemoryStream FromCookie(HttpCookie cookie)
        {
            // Reverse of ToCookie, with the same license check and the same exception when it
            // fails.
            ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
            if (mylic == null)
            {
                throw new NotImplementedException("There is no license for this feature");
            }
            return mylic.FromCookie(cookie);
        }

        #endregion cookies

        #region configurator

        /// <summary>
        /// The configuration properties below each read myLic the same way. DownloadUrl,
        /// UploadToolUrl and ReleaseTreeImplementation return null when myLic is not the download
        /// license, while the three FTP properties return an empty string. Callers must therefore
        /// test the two groups differently.
        /// </summary>
        public String DownloadUrl
        {
            get
            {
                ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
                if (mylic == null)
                {
                    return null;
                }
                return mylic.DownloadUrl;
            }
        }

        public String UploadToolUrl
        {
            get
            {
                ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
                if (mylic == null)
                {
                    return null;
                }
                return mylic.UploadToolUrl;
            }
        }

        /// <summary>
        /// Falls back to "" rather than null, like the other FTP values.
        /// </summary>
        public String DownloadFtpServer
        {
            get
            {
                ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
                if (mylic == null)
                {
                    return "";
                }
                return mylic.DownloadFtpServer;
            }
        }

        public String DownloadFtpUsername
        {
            get
            {
                ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
                if (mylic == null)
                {
                    return "";
                }
                return mylic.DownloadFtpUsername;
            }
        }

        public String DownloadFtpPassword
        {
            get
            {
                ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
                if (mylic == null)
                {
                    return "";
                }
                return mylic.DownloadFtpPassword;
            }
        }

        /// <summary>
        /// Typed as object, so callers must cast the value to whatever type myLic supplies, and
        /// must handle null when no download license is present.
        /// </summary>
        public Object ReleaseTreeImplementation
        {
            get
            {
                ICalsaViaDownloadLicense mylic = CalsaViaDatabase.myLic as ICalsaViaDownloadLicense;
                if (mylic == null)
                {
                    return null;
                }
                return mylic.ReleaseTreeImplementation;
            }
        }

        #endregion configurator


    }
}
