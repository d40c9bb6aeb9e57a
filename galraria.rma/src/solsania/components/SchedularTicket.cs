/*
 * Runs ticket, RMA and job-note stored procedures on the connection held by the Database base
 * class. Builder methods set a fresh Command, create a stored-procedure builder, add IN parameters
 * and return it without generating or executing it, so the procedure runs only once the caller
 * finishes it; they return null on a missing connection or any failure. Reader methods also
 * generate and execute, and hand back an open reader. List methods fill a DataSet inside a
 * transaction, return a DataView and throw CalsaViaException on failure. Every call replaces the
 * shared Command.
 */
using System;

using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;

using CalsaVia;
using CalsaVia.Interfaces;
using CalsaVia.Common;

namespace solsania.components
{
    /// <summary>
    /// Stores a connection to the 'view' database in the place
    /// of the standard db connection.
    /// 
    /// This class is used by the schedular function in TT
    /// </summary>
    public class SchedularTicket : Database, IDisposable
    {
        /// <summary>
        /// Only assigned by code outside this file, so it may be null here.
        /// </summary>
        private SqlConnection ticketDB;

        /// <summary>
        /// Releases ticketDB, when there is one, and then the base connection. Any exception is
        /// swallowed, so a failure on the first call also skips CloseDatabase.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (ticketDB != null)
                {
                    ticketDB.Dispose();
                }
                CloseDatabase();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only passes a connection name to the base Database; this body adds no setup of its own.
        /// </summary>
        public SchedularTicket()
            : base("Schedular Ticket Database")
        {

        }

        /// <summary>
        /// Example: InsertTicket(login, 5, 12, 40) returns a builder for SDS_INSERT_TT holding
        /// CLIENT_ID 5, SITE_ID 12 and RAISED_BY_PERSON_ID 40; the procedure has not run yet.
        /// </summary>
        public IStoredProcedureBuilder InsertTicket(LoggedInDetails login, int client, int site, int raisedBy)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                // Assigning a new command here discards whatever command an earlier call on this
                // instance left in Command.
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_INSERT_TT");

                IDataParameter p1 = builder.AddINParameter("CLIENT_ID", DbType.Int32);
                p1.Value = client;
                IDataParameter p2 = builder.AddINParameter("SITE_ID", DbType.Int32);
                p2.Value = site;
                IDataParameter p3 = builder.AddINParameter("RAISED_BY_PERSON_ID", DbType.Int32);
                p3.Value = raisedBy;

                return builder;

            }
            catch (Exception)
            {
                // Any failure while building collapses to null, the same result as a missing
                // connection, so a caller cannot tell the two apart.
                return null;
            }
        }

        /// <summary>
        /// This five-int overload targets SDS_UPDATE_TT, while the four-int overload below targets
        /// SDS_UPDATE_RMA. So UpdateTicket(login, 1, 2, 3, 9) updates ticket 9, and
        /// UpdateTicket(login, 1, 2, 3) sends 3 as RMA_ID, chosen by argument count alone.
        /// </summary>
        public IStoredProcedureBuilder UpdateTicket(LoggedInDetails login, int client, int site, int raisedBy, int callid)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_UPDATE_TT");

                IDataParameter p1 = builder.AddINParameter("CLIENT_ID", DbType.Int32);
                p1.Value = client;
                IDataParameter p2 = builder.AddINParameter("SITE_ID", DbType.Int32);
                p2.Value = site;
                IDataParameter p3 = builder.AddINParameter("RAISED_BY_PERSON_ID", DbType.Int32);
                p3.Value = raisedBy;
                // CALL_ID is the one parameter that sets this apart from the insert, which
                // otherwise takes the same three ids.
                IDataParameter p4 = builder.AddINParameter("CALL_ID", DbType.Int32);
                p4.Value = callid;

                return builder;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds SDS_UPDATE_STATE_TT with the call id and the new status text; the string
        /// parameter is added with no size.
        /// </summary>
        public IStoredProcedureBuilder ChangeStateTicket(LoggedInDetails login, int callid, string newStatus)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_UPDATE_STATE_TT");

                // Each parameter is added and given its value in one expression, which has the
                // same effect as the p1/p2 locals used in the methods above.
                builder.AddINParameter("CALL_ID", DbType.Int32).Value = callid;
                builder.AddINParameter("CALL_STATUS", DbType.String).Value = newStatus;

                return builder;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same name as the ticket update but a different procedure: the third int is sent as
        /// RMA_ID rather than as a raised-by person, and there is no call id.
        /// </summary>
        public IStoredProcedureBuilder UpdateTicket(LoggedInDetails login, int client, int site, int rma)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_UPDATE_RMA");

                builder.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                builder.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                builder.AddINParameter("RMA_ID", DbType.Int32).Value = rma;

                return builder;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the builder methods, this one generates the command and executes it. It returns
        /// an open reader that the caller must close, and null covers both a missing connection and
        /// any failure.
        /// </summary>
        public IDataReader GetTicketKeyValues(LoggedInDetails login, int ticket)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_GET_TICKET_KEY_VALUES");

                IDataParameter p1 = builder.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
                p1.Value = ticket;


                // Generate receives Command and must come first; ExecuteReader then runs that same
                // Command.
                builder.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader reader = Command.ExecuteReader();
                return reader;

            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Same steps as GetTicketKeyValues, using SDS_GET_TICKET and one SPECIFIC_CALL_ID.
        /// </summary>
        public IDataReader GetIndividualTicket(LoggedInDetails login, int ticket)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_GET_TICKET");

                IDataParameter p1 = builder.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
                p1.Value = ticket;


                builder.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader reader = Command.ExecuteReader();
                return reader;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same steps again with SDS_GET_RMA_TICKET; the id is still sent in the SPECIFIC_CALL_ID
        /// parameter.
        /// </summary>
        public IDataReader GetIndividualRmaTicket(LoggedInDetails login, int ticket)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_GET_RMA_TICKET");

                IDataParameter p1 = builder.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
                p1.Value = ticket;


                builder.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader reader = Command.ExecuteReader();
                return reader;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends both ids: with ticket 7 and historicId 3, the procedure receives SPECIFIC_CALL_ID
        /// 7 and HISTORIC_CALL_ID 3.
        /// </summary>
        public IDataReader GetIndividualHistoricTicket(LoggedInDetails login, int ticket, int historicId)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_GET_HISTORIC_TICKET");

                IDataParameter p1 = builder.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
                p1.Value = ticket;

                IDataParameter p2 = builder.AddINParameter("HISTORIC_CALL_ID", DbType.Int32);
                p2.Value = historicId;

                builder.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader reader = Command.ExecuteReader();
                return reader;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the single-item calls, this one throws CalsaViaException on a missing connection
        /// or a failure instead of returning null.
        /// </summary>
        public DataView GetTicketList(LoggedInDetails login, int callId, int assignedToId, int raisedByPersonId, 
            int siteId, int clientId, string callStatus, string orderBy, DateTime searchBefore, 
            DateTime searchAfter, DateTime modAfter, DateTime openBefore, string galrariaOurRefNo, 
            string galrariaCustRefNo, string callType, string callClass, string serials, string auxFilter, 
            string keyword)
        {

            // This check sits outside the try, so this exception carries only the method name and
            // is not wrapped again by the catch below.
            if (Connection == null)
            {
                throw new CalsaViaException("GetTicketList()");
            }
            // Declared outside the try so that the catch can roll back whatever transaction was
            // started.
            IDbTransaction tran = null;
            try
            {
                IStoredProcedureBuilder builder = null;

                // Picks the procedure. A keyword of "ab" (two or more characters) goes to the text
                // search, while "" or "a" goes to the plain list and the keyword is not sent. A
                // null keyword passes the first test and then throws on Length, which the catch
                // turns into CalsaViaException.
                if (keyword != "" && keyword.Length > 1)
                {
                    Command = Connection.CreateCommand();
                    // The transaction is started but is never attached to Command here. It is
                    // committed on success and rolled back on a failure.
                    tran = Connection.BeginTransaction();
                    builder = CreateStoredProcedureBuilder(login, "SDS_GET_TICKET_LIST_TEXTSEARCH");
                    builder.AddINParameter("CallId", DbType.Int32).Value = callId;
                    builder.AddINParameter("AssignedTo", DbType.Int32).Value = assignedToId;
                    builder.AddINParameter("RaisedBy", DbType.Int32).Value = raisedByPersonId;
                    builder.AddINParameter("SiteId", DbType.Int32).Value = siteId;
                    builder.AddINParameter("ClientId", DbType.Int32).Value = clientId;
                    // In this branch CallStatus and OrderedBy carry no size, whereas the plain
                    // branch limits both to 10.
                    builder.AddINParameter("CallStatus", DbType.String).Value = callStatus;
                    builder.AddINParameter("OrderedBy", DbType.String).Value = orderBy;
                    builder.AddINParameter("BeforeDate", DbType.DateTime).Value = searchBefore;
                    builder.AddINParameter("AfterDate", DbType.DateTime).Value = searchAfter;
                    builder.AddINParameter("ModAfterDate", DbType.DateTime).Value = modAfter;
                    builder.AddINParameter("OpenBeforeDate", DbType.DateTime).Value = openBefore;
                    builder.AddINParameter("OurRef", DbType.String, 20).Value = galrariaOurRefNo;
                    builder.AddINParameter("CustRef", DbType.String, 20).Value = galrariaCustRefNo;
                    builder.AddINParameter("CallType", DbType.String, 10).Value = callType;
                    builder.AddINParameter("CallClass", DbType.String, 10).Value = callClass;
                    builder.AddINParameter("SerialNumber", DbType.String, 250).Value = serials;
                    builder.AddINParameter("AuxFilter", DbType.String, 10).Value = auxFilter;
                    // Keyword, sized 50, is the only parameter that the plain branch does not
                    // send.
                    builder.AddINParameter("Keyword", DbType.String, 50).Value = keyword;
                }
                else
                {
                    Command = Connection.CreateCommand();
                    tran = Connection.BeginTransaction();
                    builder = CreateStoredProcedureBuilder(login, "SDS_GET_TICKET_LIST");
                    builder.AddINParameter("CallId", DbType.Int32).Value = callId;
                    builder.AddINParameter("AssignedTo", DbType.Int32).Value = assignedToId;
                    builder.AddINParameter("RaisedBy", DbType.Int32).Value = raisedByPersonId;
                    builder.AddINParameter("SiteId", DbType.Int32).Value = siteId;
                    builder.AddINParameter("ClientId", DbType.Int32).Value = clientId;
                    builder.AddINParameter("CallStatus", DbType.String, 10).Value = callStatus;
                    builder.AddINParameter("OrderedBy", DbType.String, 10).Value = orderBy;
                    builder.AddINParameter("BeforeDate", DbType.DateTime).Value = searchBefore;
                    builder.AddINParameter("AfterDate", DbType.DateTime).Value = searchAfter;
                    builder.AddINParameter("ModAfterDate", DbType.DateTime).Value = modAfter;
                    builder.AddINParameter("OpenBeforeDate", DbType.DateTime).Value = openBefore;
                    builder.AddINParameter("OurRef", DbType.String, 20).Value = galrariaOurRefNo;
                    builder.AddINParameter("CustRef", DbType.String, 20).Value = galrariaCustRefNo;
                    builder.AddINParameter("CallType", DbType.String, 10).Value = callType;
                    builder.AddINParameter("CallClass", DbType.String, 10).Value = callClass;
                    builder.AddINParameter("SerialNumber", DbType.String, 250).Value = serials;
                    builder.AddINParameter("AuxFilter", DbType.String, 10).Value = auxFilter;
                }


                // Generate is called in reader mode, but the rows are read below through a data
                // adapter built on the same Command.
                builder.Generate(ExecuteMode.ExecuteReader, Command);

                IDbDataAdapter adapter = CreateDataAdapter(Command);
                DataSet dataSet = new DataSet("TICKETS");
                // Fill loads each result set as its own table, and only the first one is used,
                // renamed TICKET_LIST. If the procedure returns no result set, Tables[0] throws
                // and the catch rolls back.
                adapter.Fill(dataSet);

                dataSet.Tables[0].TableName = "TICKET_LIST";
                // The commit comes after the rows are held in the DataSet, so the returned view
                // does not depend on the transaction.
                tran.Commit();
                DataView view = new DataView(dataSet.Tables["TICKET_LIST"]);

                return view;
            }
            catch (Exception e)
            {
                // tran is still null if CreateCommand or BeginTransaction failed, so Rollback is
                // attempted only when a transaction exists.
                if (tran != null)
                {
                    tran.Rollback();
                }
                // The original exception is wrapped, so callers see CalsaViaException for every
                // failure inside the try.
                throw new CalsaViaException(e);
            }
        }

        /// <summary>
        /// Passes SuppressInfo as false, so notes of every type are kept.
        /// </summary>
        public DataView GetJobNoteList(LoggedInDetails login, int callId, string toDate)
        {
            return GetJobNoteList(login, callId, toDate, false);
        }

        public DataView GetJobNoteList(LoggedInDetails login, int callId, string toDate, bool SuppressInfo)
        {
            if (Connection == null)
            {
                throw new CalsaViaException("GetJobNoteList()");
            }
            IDbTransaction tran = null;
            try
            {
                Command = Connection.CreateCommand();
                tran = Connection.BeginTransaction();

                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login, "SDS_GET_JOB_NOTES");
                builder.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
                // TO_DATE is sent as a string, so its format is whatever the caller passes in.
                builder.AddINParameter("TO_DATE", DbType.String).Value = toDate;
                builder.Generate(ExecuteMode.ExecuteReader, Command);

                IDbDataAdapter adapter = CreateDataAdapter(Command);
                DataSet dataSet = new DataSet("TICKETS");
                adapter.Fill(dataSet);
                // The first result table is renamed so that the view below can look it up by that
                // name.
                dataSet.Tables[0].TableName = "SUPPORT_CALL_NOTES";
                DataView view = new DataView(dataSet.Tables["SUPPORT_CALL_NOTES"]);
                tran.Commit();
                // The filter only hides rows in the view; rows with NOTE_TYPE 'INFO' remain in the
                // underlying SUPPORT_CALL_NOTES table.
                if (SuppressInfo)
                {
                    view.RowFilter = "NOTE_TYPE<>'INFO'";
                }
                return view;
            }
            catch (Exception e)
            {
                if (tran != null)
                {
                    tran.Rollback();
                }
                throw new CalsaViaException(e);
            }
        }

        /// <summary>
        /// This is a reader like the Get methods above, but it throws CalsaViaException on a
        /// missing connection or a failure instead of returning null. It needs the client, site,
        /// call and note ids.
        /// </summary>
        public IDataReader GetIndividualJobNote(LoggedInDetails login, int client, int site, int callId, int noteId)
        {
            if (Connection == null)
            {
                throw new CalsaViaException("GetJobNoteList()");
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_GET_JOB_NOTE");

                builder.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                builder.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                builder.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
                builder.AddINParameter("NOTE_ID", DbType.Int32).Value = noteId;

                builder.Generate(ExecuteMode.ExecuteReader, Command);
                IDataReader reader = Command.ExecuteReader();
                return reader;

            }
            catch (Exception e)
            {
                throw new CalsaViaException(e);
            }
        }


        /// <summary>
        /// Returns an unexecuted SDS_CREATE_JOB_NOTE builder holding CallId; any further parameters
        /// are left to the caller before the procedure runs.
        /// </summary>
        public IStoredProcedureBuilder AddJobNote(LoggedInDetails login, int client, int site, int callId)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_CREATE_JOB_NOTE");

                IDataParameter p1 = builder.AddINParameter("CallId", DbType.Int32);
                p1.Value = callId;

                return builder;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds SDS_UPDATE_JOB_NOTE with the same four ids that GetIndividualJobNote reads by,
        /// and leaves execution to the caller.
        /// </summary>
        public IStoredProcedureBuilder UpdateJobNote(LoggedInDetails login, int client, int site, int callId, int noteId)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login,
                    "SDS_UPDATE_JOB_NOTE");

                builder.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
                builder.AddINParameter("SITE_ID", DbType.Int32).Value = site;
                builder.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
                builder.AddINParameter("NOTE_ID", DbType.Int32).Value = noteId;
                return builder;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builder for SDS_CREATE_AUTO_MESSAGE with the call id, message text and reference. Like
        /// the other builders, it is returned unexecuted, or null when there is no connection or a
        /// step fails.
        /// </summary>
        public IStoredProcedureBuilder AddNonRepeatAutoMessage(LoggedInDetails login, int callId, string message, string reference)
        {
            if (Connection == null)
            {
                return null;
            }
            try
            {
                Command = Connection.CreateCommand();
                IStoredProcedureBuilder builder = CreateStoredProcedureBuilder(login, "SDS_CREATE_AUTO_MESSAGE");
                builder.AddINParameter("CallId", DbType.Int32).Value = callId;
                builder.AddINParameter("NoteText", DbType.String, 0).Value = message;
                builder.AddINParameter("NoteReference", DbType.String, 0).Value = reference;
                return builder;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
