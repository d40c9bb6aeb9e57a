/*
 * Wraps named stored procedures behind one connection-holding class, covering contracts, RMA
 * tickets, product codes, shipments and serial-number uploads. Most read methods create a command
 * from the inherited Connection, let a stored-procedure builder fill it, run ExecuteReader and
 * hand the open reader to the caller, while a few fill and return a DataSet instead. The Insert
 * and Update methods return a builder carrying only the key IN parameters and run nothing
 * themselves. The upload methods share ids: NewUpload returns the id that the bulk inserts stamp
 * on every row and that the commit procedures take. Each data method answers a missing connection
 * or any exception with null, false or 0 rather than throwing.
 */
using System;
using System.Data;
using CalsaVia;
using CalsaVia.Interfaces;

namespace solsania.components
{
    /// <summary>
    /// Derives from the library's Database class, which supplies Connection, the settable Command,
    /// CloseDatabase and the builder, command and adapter factories; IDisposable lets a using block
    /// close the connection.
    /// </summary>
    public class RmaDatabase : Database, IDisposable
    {
        /// <summary>
        /// Handle the standard IDisposable to close the database connection
        /// </summary>
        public void Dispose()
        {
            // The empty catch keeps Dispose from throwing anything CloseDatabase raises, so
            // disposing an instance whose connection is already closed or broken does not fail.
            try
            {
                this.CloseDatabase();
            }
            catch { }
        }

        /// <summary>
        /// The only setup here is the fixed name handed to the base constructor; whatever
        /// connecting the base does happens there.
        /// </summary>
        public RmaDatabase()
             : base("RMA Database")
        {
        }

        /// <summary>
        /// Returns the open reader from PROC_GET_CONTRACT_LIST for the given client; the caller
        /// owns the reader and should close it, and a null result can mean either no connection or
        /// a failure, which the method does not tell apart.
        /// </summary>
        public IDataReader GetContractList(LoggedInDetails login, string cType, int client, int element)
        {

            // Guard repeated in every data method here: without a connection nothing is attempted
            // and the method's failure value comes back at once.
            if (Connection == null)
                return null;

            try
            {
                IDbCommand command = Connection.CreateCommand();
                // The builder takes the login and procedure name; each method adds its IN
                // parameters first and then calls Generate, which writes the procedure call into
                // the command passed to it.
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_CONTRACT_LIST");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value=client;
                spb.Generate(ExecuteMode.ExecuteReader, command);
                // The reader is returned open and not wrapped in a using, so it stays usable after
                // the method ends and lives until the caller closes it.
                IDataReader dataReader = command.ExecuteReader();

                return dataReader;
            }
            catch (Exception ex)
            {
                // Any exception from building or executing becomes null; nothing is logged or
                // rethrown, so callers see the same result as for a missing connection.
                return null;
            }

        }

        /// <summary>
        /// Calls PROC_GET_CONTRACTS with ELEMENT_ID fixed at 0 and the given contract as
        /// SPECIFIC_CONTRACT, returning the open reader or null.
        /// </summary>
        public IDataReader GetWaranteePeriods(LoggedInDetails login, int client, int contract)
        {
            if (Connection == null)
                return null;

            try
            {
                IDbCommand command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_CONTRACTS");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = 0;
                spb.AddINParameter("SPECIFIC_CONTRACT", DbType.String).Value = contract;
                spb.Generate(ExecuteMode.ExecuteReader, command);
                IDataReader dataReader = command.ExecuteReader();

                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Same PROC_GET_CONTRACTS call as the other contract readers, but with the caller's
        /// element in ELEMENT_ID instead of 0, so one procedure serves both views depending on
        /// which ids are filled.
        /// </summary>
        public IDataReader GetIndividualContract(LoggedInDetails login, int client, int contract, int element)
        {
            if (Connection == null)
                return null;

            try
            {
                IDbCommand command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_CONTRACTS");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = element;
                spb.AddINParameter("SPECIFIC_CONTRACT", DbType.Int32).Value = contract;
                spb.Generate(ExecuteMode.ExecuteReader, command);
                IDataReader dataReader = command.ExecuteReader();

                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares PROC_UPDATE_CONTRACT without running it: the builder comes back holding client,
        /// element and contract, and the procedure runs only once a caller generates it into a
        /// command and executes it.
        /// </summary>
        public IStoredProcedureBuilder UpdateContract(LoggedInDetails login, int client, int element, int contract)
        {
            if (Connection == null)
                return null;

            try
            {
                // Assigning the instance's Command instead of a local replaces whatever command
                // was held there before, so builders prepared one after another on one instance do
                // not each keep their own Command.
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_UPDATE_CONTRACT");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = element;
                spb.AddINParameter("SPECIFIC_CONTRACT", DbType.Int32).Value = contract;
                // The builder goes back with only the key parameters attached; Generate has not
                // been called on it here.
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares PROC_INSERT_CONTRACT with only CLIENT_ID set, following the same
        /// unexecuted-builder pattern as UpdateContract; null means no connection or a failure
        /// while building.
        /// </summary>
        public IStoredProcedureBuilder InsertContract(LoggedInDetails login, int client)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_INSERT_CONTRACT");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Another PROC_GET_CONTRACTS reader, here with ELEMENT_ID 0 and the contract passed as an
        /// Int32 SPECIFIC_CONTRACT.
        /// </summary>
        public IDataReader GetContractElementList(LoggedInDetails login, int client, int contract)
        {
            if (Connection == null)
                return null;

            try
            {
                IDbCommand command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_CONTRACTS");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = 0;
                spb.AddINParameter("SPECIFIC_CONTRACT", DbType.Int32).Value = contract;
                spb.Generate(ExecuteMode.ExecuteReader, command);
                IDataReader dataReader = command.ExecuteReader();

                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares PROC_INSERT_RMA with client and site, replacing the shared Command, and leaves
        /// execution to the caller.
        /// </summary>
        public IStoredProcedureBuilder InsertRma(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_INSERT_RMA");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs SDS_GET_RMA_TICKET with CLIENT_ID, SITE_ID and SPECIFIC_RMA and returns the reader
        /// open, or null on no connection or failure.
        /// </summary>
        public IDataReader GetRmaList(LoggedInDetails login, string filter, int client, int sites)
        {

            if (Connection == null)
                return null;

            try
            {
                // Unlike the contract readers, this command is kept on this.Command, so the
                // instance keeps referencing it until the next method reassigns that property.
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "SDS_GET_RMA_TICKET");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = sites;
                spb.AddINParameter("SPECIFIC_RMA", DbType.Int32).Value = sites;
                spb.Generate(ExecuteMode.ExecuteReader, this.Command);
                IDataReader dataReader = this.Command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Reads through the same SDS_GET_RMA_TICKET procedure as GetRmaList but passes only CallId
        /// set to rma, a different parameter set for the same call.
        /// </summary>
        public IDataReader GetIndividualRma(LoggedInDetails login, int client, int site, int rma)
        {

            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "SDS_GET_RMA_TICKET");
                spb.AddINParameter("CallId", DbType.Int32).Value = rma;
                spb.Generate(ExecuteMode.ExecuteReader, this.Command);
                IDataReader dataReader = this.Command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// Reads PROC_GET_MAIN_ELEMENTS with no IN parameters added, returning the open reader or
        /// null.
        /// </summary>
        public IDataReader GetElementList(LoggedInDetails login)
        {

            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_MAIN_ELEMENTS");
                spb.Generate(ExecuteMode.ExecuteReader, this.Command);
                IDataReader dataReader = this.Command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        // PRODUCTCODE INSERT

        public IStoredProcedureBuilder InsertProductCode(LoggedInDetails login, int element)
        {
            // Prepares PROC_INSERT_PRODUCTCODE under the given element; as with the other Insert
            // methods, the builder is returned unexecuted and the shared Command is replaced.
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_INSERT_PRODUCTCODE");
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = element;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // PRODUCTCODE UPDATE

        public IStoredProcedureBuilder UpdateProductCode(LoggedInDetails login, int element, int pcode)
        {
            // Prepares PROC_UPDATE_PRODUCTCODE keyed by element and product code id and returns it
            // for the caller to complete and run.
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_UPDATE_PRODUCTCODE");
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = element;
                spb.AddINParameter("PRODUCTCODE_ID", DbType.Int32).Value = pcode;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // GET LIST OF PRODUCTCODES
        public IDataReader GetProductCodeList(LoggedInDetails login, int element)
        {

            // Lists product codes for an element; passing 0 as SPECIFIC_PRODUCTCODE here, against
            // a real id in GetIndividualProductCode, is the only difference between the two calls.
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_PRODUCTCODES");
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = element;
                spb.AddINParameter("SPECIFIC_PRODUCTCODE", DbType.Int32).Value = 0;
                spb.Generate(ExecuteMode.ExecuteReader, this.Command);
                IDataReader dataReader = this.Command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        // GET INDIVIDUAL PRODUCTCODE
        public IDataReader GetIndividualProductCode(LoggedInDetails login, int element, int pcode)
        {
            // Passes pcode where GetProductCodeList passes 0; the rest of the call is identical.
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_PRODUCTCODES");
                spb.AddINParameter("ELEMENT_ID", DbType.Int32).Value = element;
                spb.AddINParameter("SPECIFIC_PRODUCTCODE", DbType.Int32).Value = pcode;
                spb.Generate(ExecuteMode.ExecuteReader, this.Command);
                IDataReader dataReader = this.Command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // PURCHASE ORDER ITEMS
        public IDataReader GetPurchaseOrderItems(LoggedInDetails login, int poid)
        {
            // Reads PROC_GET_PO_ITEMS for one purchase order id through the shared Command.
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_PO_ITEMS");
                spb.AddINParameter("SPECIFIC_PO_ID", DbType.Int32).Value = poid;
                spb.Generate(ExecuteMode.ExecuteReader, this.Command);
                IDataReader dataReader = this.Command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists shipments for client and site with SHIPMENT_ID 0 and an empty STATUS, using a
        /// local command so the instance's Command is left as it was.
        /// </summary>
        public IDataReader GetAllShipmentsList(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {

                IDbCommand command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_SHIPMENTS");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                spb.AddINParameter("SHIPMENT_ID", DbType.Int32).Value = 0;
                spb.AddINParameter("STATUS", DbType.String).Value = "";
                spb.Generate(ExecuteMode.ExecuteReader, command);
                IDataReader dataReader = command.ExecuteReader();
                return dataReader;

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Identical to GetAllShipmentsList except that SHIPMENT_ID carries the requested shipment
        /// instead of 0.
        /// </summary>
        public IDataReader GetIndividualShipment(LoggedInDetails login, int client, int site, int shipment)
        {
            if (Connection == null)
                return null;

            try
            {

                IDbCommand command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_SHIPMENTS");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                spb.AddINParameter("SHIPMENT_ID", DbType.Int32).Value = shipment;
                spb.AddINParameter("STATUS", DbType.String).Value = "";
                spb.Generate(ExecuteMode.ExecuteReader, command);
                IDataReader dataReader = command.ExecuteReader();
                return dataReader;

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares PROC_INSERT_SHIPMENT with client and site and returns it unexecuted.
        /// </summary>
        public IStoredProcedureBuilder InsertShipment(LoggedInDetails login, int client, int site)
        {
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_INSERT_SHIPMENT");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // UPDATE SHIPMENT
        public IStoredProcedureBuilder UpdateShipment(LoggedInDetails login, int client, int site, int shipment)
        {
            // Prepares PROC_UPDATE_SHIPMENT keyed by client, site and shipment; nothing is run
            // here.
            if (Connection == null)
                return null;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_UPDATE_SHIPMENT");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                spb.AddINParameter("SHIPMENT_ID", DbType.Int32).Value = shipment;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates an upload record through PROC_NEW_UPLOAD and returns the id the procedure writes
        /// to its NEW_ID output parameter; 0 stands for no connection or any failure, so a failed
        /// call and a procedure that reports 0 look the same to callers.
        /// </summary>
        public int NewUpload(LoggedInDetails login, int client, int site, int shipment_id, string type)
        {
            if (Connection == null)
                return 0;

            try
            {
                this.Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_NEW_UPLOAD");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                spb.AddINParameter("SHIPMENT_ID", DbType.Int32).Value = shipment_id;
                spb.AddINParameter("TYPE", DbType.String).Value = type;
                // Output parameter seeded with 0 before the call; its value is read only after
                // ExecuteNonQuery has run.
                IDataParameter upload_id = spb.AddOUTParameter("NEW_ID", DbType.Int32);
                upload_id.Value = 0;
                spb.Generate(ExecuteMode.ExecuteNonQuery, this.Command);
                this.Command.ExecuteNonQuery();
                // Convert.ToInt32 throws InvalidCastException on a DBNull output, which the catch
                // turns into 0 like any other failure.
                int uploadId = Convert.ToInt32(upload_id.Value);
                return uploadId;
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads PROC_GET_UPLOADS, passing factory as SITE_ID along with the upload id, and the
        /// filter as a string parameter declared with size 10.
        /// </summary>
        public IDataReader GetUploadList(LoggedInDetails login, string filter, int factory, int upload_id)
        {

            if (Connection == null)
                return null;

            try
            {
                IDbCommand command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_UPLOADS");
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = factory;
                spb.AddINParameter("UPLOAD_ID", DbType.Int32).Value = upload_id;
                spb.AddINParameter("FILTER", DbType.String, 10).Value = filter;
                spb.Generate(ExecuteMode.ExecuteReader, command);
                IDataReader dataReader = command.ExecuteReader();
                return dataReader;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses pasted text into rows of UPLOADED_ELEMENTS under one shipment and upload and
        /// writes them through a data adapter; returns true only when the fill, the row building
        /// and Update all complete without an exception.
        /// </summary>
        public bool BulkInsertShipmentElements(LoggedInDetails login, BtTextBox data, int shipment_id, int upload_id, int element, int productcode)
        {
            if (Connection == null)
                return false;

            try
            {
                IDbDataAdapter dataAdapter = this.CreateDataAdapter();

                IDbConnection SqlDataConnection = this.Connection;

                // The select loads the rows already stored under this upload id, and the mapping
                // sends the adapter's default "Table" result into the UPLOADED_ELEMENTS table
                // built below.
                dataAdapter.SelectCommand = this.CreateCommand("SELECT * FROM UPLOADED_ELEMENTS WHERE " + " UPLOAD_ID=" + upload_id, SqlDataConnection);
                dataAdapter.TableMappings.Add("Table", "UPLOADED_ELEMENTS");

                // Opened explicitly here and closed after Update; the Close is reached only when
                // no earlier step throws.
                SqlDataConnection.Open();
                DataSet DataSetOne = new DataSet();
                DataSetOne.Tables.Add("UPLOADED_ELEMENTS");
                DataTable DataTableOne = DataSetOne.Tables["UPLOADED_ELEMENTS"];
                // Columns are declared before Fill so loaded and new rows share one shape; SITE_ID
                // is declared but the loop never sets it, so new rows hold DBNull there.
                DataTableOne.Columns.Add("UPLOAD_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("SHIPMENT_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("RMA_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("SITE_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("ELEMENT_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("PRODCODE_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("SERIAL_NUMBER", typeof(System.String));
                DataTableOne.Columns.Add("IMIE", typeof(System.String));
                DataTableOne.Columns.Add("STATUS", typeof(System.String));
                // With the adapter's default AcceptChangesDuringFill, loaded rows are marked
                // unchanged, so the later Update sends only the rows added in the loop.
                dataAdapter.Fill(DataSetOne);

                string Lines = data.Text;

                // Splits on '\n' only, so a Windows line end leaves '\r' at the end of each line's
                // last field. For "SN1,IM1\nSN2\n\nSN3" the rows are (SN1, IM1) and (SN2, empty
                // IMIE); the blank line stops the loop and SN3 is never read.
                foreach (string line in Lines.Split('\n'))
                {
                    // break, not continue: the first empty line ends the whole import, which also
                    // covers the empty piece a trailing newline leaves at the end.
                    if (line == "")
                    {
                        break;
                    }

                    // SERIAL NUMBER AND IMIE SEPERATED BY COMMA
                    string[] words = line.Split(',');

                    // CREATE NEW TABLE ROW
                    DataRow tr = DataTableOne.NewRow();

                    // GET SERIAL NUMBER AND IF EXISTS IMIE
                    string sn = words[0];
                    string imie = "";

                    // Only a line with exactly two comma-separated parts gets an IMIE; "A,B,C"
                    // yields three parts, so IMIE stays empty and only A is kept as the serial
                    // number.
                    if (words.Length == 2)
                        imie = words[1];
                    else
                        imie = "";

                    // Every new row carries the same shipment, element, product code and upload
                    // id, RMA_ID 0 and STATUS "NEW"; only the serial number and IMIE vary per
                    // line.
                    tr["SHIPMENT_ID"] = shipment_id;
                    tr["RMA_ID"] = 0;
                    tr["ELEMENT_ID"] = element;
                    tr["PRODCODE_ID"] = productcode;
                    tr["SERIAL_NUMBER"] = sn;
                    tr["IMIE"] = imie;
                    tr["STATUS"] = "NEW";
                    tr["UPLOAD_ID"] = upload_id;

                    // ADD NEW ROW TO TABLE
                    DataTableOne.Rows.Add(tr);
                }

                // Rows added in the loop are in Added state, so these are what Update sends
                // through the adapter for the mapped table.
                dataAdapter.Update(DataSetOne);

                SqlDataConnection.Close();

            }
            catch (Exception ex)
            {
                // Any exception, from Open, Fill, parsing or Update, becomes false with no detail
                // kept.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills a DataSet from PROC_GET_PENDING_UPLOAD_ELEMENTS between BeginTransaction and
        /// Commit and returns it, or null on no connection or failure.
        /// </summary>
        public DataSet GetShipmentElements(LoggedInDetails login, int shipment_id, int upload_id)
        {
            if (Connection == null)
                return null;

            try
            {
                IDbConnection dataConnection = Connection;

                IDbCommand dataCommand = dataConnection.CreateCommand();

                // This transaction is committed only after Fill succeeds; when an exception jumps
                // to the catch, Commit is never called on it.
                IDbTransaction transaction = dataConnection.BeginTransaction();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_PENDING_UPLOAD_ELEMENTS");
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);

                // The adapter wraps the generated command; with no table mapping, Fill places the
                // result in a table with the default name "Table" inside the new DataSet.
                IDbDataAdapter dataAdapter = CreateDataAdapter(dataCommand);
                DataSet DataSetOne = new DataSet();
                dataAdapter.Fill(DataSetOne);

                transaction.Commit();

                return DataSetOne;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the serial number of one pending upload row through PROC_UPDATE_PENDING_SN; true
        /// means the call and Commit raised no exception, not that a matching row was found.
        /// </summary>
        public bool UpdatePendingSerialnumber(LoggedInDetails login, int uniqueId, string sn)
        {
            if (Connection == null)
                return false;

            try
            {
                IDbCommand dataCommand = Connection.CreateCommand();

                IDbTransaction transaction = Connection.BeginTransaction();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_UPDATE_PENDING_SN");
                spb.AddINParameter("UNIQUE_ID", DbType.Int32).Value = uniqueId;
                spb.AddINParameter("SERIAL_NUMBER", DbType.String).Value = sn;
                // The procedure runs through ExecuteReader, and the returned reader is not kept or
                // read.
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand); dataCommand.ExecuteReader();

                transaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Same shape as UpdatePendingSerialnumber, setting STATUS on the pending row with the
        /// given unique id through PROC_UPDATE_PENDING_STATUS.
        /// </summary>
        public bool UpdatePendingStatus(LoggedInDetails login, int uniqueId, string status)
        {
            if (Connection == null)
                return false;

            try
            {
                IDbCommand dataCommand = Connection.CreateCommand();

                IDbTransaction transaction = Connection.BeginTransaction();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_UPDATE_PENDING_STATUS");
                spb.AddINParameter("UNIQUE_ID", DbType.Int32).Value = uniqueId;
                spb.AddINParameter("STATUS", DbType.String).Value = status;
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);
                dataCommand.ExecuteReader();

                transaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs PROC_COMMIT_PENDING_UPLOADS for one upload id, the same id
        /// BulkInsertShipmentElements stamps on each row it adds; true only means no exception was
        /// raised.
        /// </summary>
        public bool CommitPendingUpload(LoggedInDetails login, int upload_id)
        {
            if (Connection == null)
                return false;

            try
            {
                IDbCommand dataCommand = Connection.CreateCommand();

                IDbTransaction transaction = Connection.BeginTransaction();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_COMMIT_PENDING_UPLOADS");
                spb.AddINParameter("UPLOAD_ID", DbType.Int32).Value = upload_id;
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);
                dataCommand.ExecuteReader();

                transaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        // GET SHIPPED ELEMENTS
        public DataSet GetShippedElements(LoggedInDetails login, int shipment_id, int upload_id)
        {
            // Reads PROC_GET_SHIPPED_ELEMENTS into a DataSet named RMA_SHIPPED_ELEMENTS; here the
            // transaction begins before the command is created, and Commit again follows only a
            // successful Fill.
            if (Connection == null)
                return null;

            try
            {
                IDbConnection dataConnection = Connection;

                IDbTransaction transaction = dataConnection.BeginTransaction();

                IDbCommand dataCommand = Connection.CreateCommand();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_SHIPPED_ELEMENTS");
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);

                IDbDataAdapter dataAdapter = CreateDataAdapter(dataCommand);
                DataSet DataSetOne = new DataSet("RMA_SHIPPED_ELEMENTS");
                dataAdapter.Fill(DataSetOne);

                transaction.Commit();

                return DataSetOne;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        // INSERT RMA ELEMENTS TO UPLOAD TABLE
        public bool BulkInsertRmaElements(LoggedInDetails login, BtTextBox data, int rma_id, int upload_id, int element, int productcode)
        {
            // RMA counterpart of BulkInsertShipmentElements with the same parsing and row layout,
            // but each row carries rma_id with SHIPMENT_ID 0, and the work sits between
            // BeginTransaction and Commit.
            if (Connection == null)
                return false;

            try
            {
                IDbConnection dataConnection = Connection;

                IDbTransaction transaction = dataConnection.BeginTransaction();

                IDbCommand dataCommand = Connection.CreateCommand();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "UPLOADED");
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);

                IDbDataAdapter dataAdapter = this.CreateDataAdapter();
                // As in BulkInsertShipmentElements: the SELECT gives the table shape from which the
                // INSERT is derived, and the rows fill the UPLOADED_ELEMENTS table built below.
                dataAdapter.SelectCommand = this.CreateCommand("SELECT * FROM UPLOADED_ELEMENTS WHERE " + " UPLOAD_ID=" + upload_id, dataConnection);
                dataAdapter.TableMappings.Add("Table", "UPLOADED_ELEMENTS");

                dataConnection.Open();

                DataSet DataSetOne = new DataSet("UPLOADED_ELEMENTS");
                DataSetOne.Tables.Add("UPLOADED_ELEMENTS");
                DataTable DataTableOne = DataSetOne.Tables["UPLOADED_ELEMENTS"];
                DataTableOne.Columns.Add("UPLOAD_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("RMA_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("SHIPMENT_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("SITE_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("ELEMENT_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("PRODCODE_ID", typeof(System.Int32));
                DataTableOne.Columns.Add("SERIAL_NUMBER", typeof(System.String));
                DataTableOne.Columns.Add("IMIE", typeof(System.String));
                DataTableOne.Columns.Add("STATUS", typeof(System.String));
                dataAdapter.Fill(DataSetOne);

                string Lines = data.Text;

                // Parsing matches BulkInsertShipmentElements: split on '\n', stop at the first
                // empty line, take the first comma part as the serial number, and take the second
                // as IMIE only when there are exactly two parts.
                foreach (string line in Lines.Split('\n'))
                {
                    if (line == "")
                    {
                        break;
                    }

                    string[] words = line.Split(',');
                    DataRow tr = DataTableOne.NewRow();

                    string sn = words[0];
                    string imie = "";

                    if (words.Length == 2)
                        imie = words[1];
                    else
                        imie = "";

                    // Rows are keyed by rma_id with SHIPMENT_ID 0, the mirror of the shipment
                    // import, which sets RMA_ID 0 instead.
                    tr["SHIPMENT_ID"] = 0;
                    tr["RMA_ID"] = rma_id;
                    tr["ELEMENT_ID"] = element;
                    tr["PRODCODE_ID"] = productcode;
                    tr["SERIAL_NUMBER"] = sn;
                    tr["IMIE"] = imie;
                    tr["STATUS"] = "NEW";
                    tr["UPLOAD_ID"] = upload_id;
                    DataTableOne.Rows.Add(tr);
                }

                // Only the rows added in the loop are in Added state, so those are what Update
                // sends; Commit and Close follow only if it does not throw.
                dataAdapter.Update(DataSetOne);

                transaction.Commit();

                dataConnection.Close();

            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills a DataSet named UPLOADED_ELEMENTS from PROC_GET_PENDING_RMA_ELEMENTS inside a
        /// begin/commit pair, returning null on no connection or failure.
        /// </summary>
        public DataSet GetPendingRmaElements(LoggedInDetails login, int rma_id, int upload_id)
        {
            if (Connection == null)
                return null;

            try
            {
                IDbConnection dataConnection = Connection;

                IDbTransaction transaction = dataConnection.BeginTransaction();

                IDbCommand dataCommand = Connection.CreateCommand();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_PENDING_RMA_ELEMENTS");
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);

                IDbDataAdapter dataAdapter = CreateDataAdapter(dataCommand);
                DataSet DataSetOne = new DataSet("UPLOADED_ELEMENTS");
                dataAdapter.Fill(DataSetOne);

                transaction.Commit();

                return DataSetOne;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern with PROC_GET_RMA_ELEMENTS, filling a DataSet named VIEW_RETURNED_ELEMENTS.
        /// </summary>
        public DataSet GetRmaElements(LoggedInDetails login, int rma_id, int upload_id)
        {
            if (Connection == null)
                return null;

            try
            {
                IDbConnection dataConnection = Connection;

                IDbTransaction transaction = dataConnection.BeginTransaction();

                IDbCommand dataCommand = Connection.CreateCommand();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_GET_RMA_ELEMENTS");
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);

                IDbDataAdapter dataAdapter = CreateDataAdapter(dataCommand);
                DataSet DataSetOne = new DataSet("VIEW_RETURNED_ELEMENTS");
                dataAdapter.Fill(DataSetOne);

                transaction.Commit();

                return DataSetOne;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs PROC_COMMIT_RMA_UPLOADS with both the upload id and the RMA id, so the procedure
        /// receives which ticket the uploaded rows belong to; true only means no exception was
        /// raised.
        /// </summary>
        public bool CommitPendingRmaUpload(LoggedInDetails login, int upload_id, int rma_id)
        {
            if (Connection == null)
                return false;

            try
            {
                IDbCommand dataCommand = Connection.CreateCommand();

                IDbTransaction transaction = Connection.BeginTransaction();

                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "PROC_COMMIT_RMA_UPLOADS");
                spb.AddINParameter("UPLOAD_ID", DbType.Int32).Value = upload_id;
                spb.AddINParameter("RMA_ID", DbType.Int32).Value = rma_id;
                spb.Generate(ExecuteMode.ExecuteReader, dataCommand);
                dataCommand.ExecuteReader();

                transaction.Commit();

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Prepares SDS_INSERT_RMA with client, site and the raising person's id, returning the
        /// builder unexecuted after replacing the shared Command.
        /// </summary>
        public IStoredProcedureBuilder InsertRmaTicket(LoggedInDetails login, int client, int site, int raisedBy)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "SDS_INSERT_RMA");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                spb.AddINParameter("RAISED_BY_PERSON_ID", DbType.Int32).Value = raisedBy;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Prepares SDS_UPDATE_RMA with the same fields as InsertRmaTicket plus CALL_ID set to
        /// rmaNo; nothing is run here.
        /// </summary>
        public IStoredProcedureBuilder UpdateRmaTicket(LoggedInDetails login, int client, int site, int raisedBy, int rmaNo)
        {
            if (Connection == null)
                return null;

            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder spb = CreateStoredProcedureBuilder(login, "SDS_UPDATE_RMA");
                spb.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                spb.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                spb.AddINParameter("RAISED_BY_PERSON_ID", DbType.Int32).Value = raisedBy;
                spb.AddINParameter("CALL_ID", DbType.Int32).Value = rmaNo;
                return spb;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
