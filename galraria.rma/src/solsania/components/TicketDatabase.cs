/*
 * Wraps ticket, job-note, notification and report stored procedures on top of the Database base
 * class, which supplies Connection, the shared Command and the procedure builders. Each data
 * method replaces the shared Command with a fresh one from Connection, names a stored procedure
 * through CreateStoredProcedureBuilder and adds its IN parameters. From there the methods split
 * into four groups. Builder methods hand the unexecuted builder back to the caller, and reader
 * methods generate and run the command and return an open reader. List and report methods fill a
 * DataSet inside a transaction and return a DataView over its first table, while the posting
 * methods execute at once and return an OUT parameter. Most failures become null or 0, but
 * GetTicketList, GetJobNoteList and GetIndividualJobNote throw CalsaViaException instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalsaVia;
using CalsaVia.Common;
using CalsaVia.Interfaces;

// debugging
using galraria.rma;

namespace solsania.components
{
	/// <summary>
	/// Inherits Connection, Command, CreateStoredProcedureBuilder, CreateDataAdapter and the
	/// transaction helpers from Database, and adds IDisposable so it can be used in a using block.
	/// </summary>
	public class TicketDatabase : Database, IDisposable
	{        
		private SqlConnection ticketDB;
		
        /// <summary>
        /// Both disposal calls sit in one try whose empty catch swallows every exception, so
        /// Dispose never throws to its caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ticketDB.Dispose();				
				CloseDatabase(); 			
            }
            catch
            {
            }
        }
		
		/// <summary>
		/// Passes the fixed label "Ticket Database" to the base constructor and does no connection
		/// work of its own.
		/// </summary>
		public TicketDatabase ( ) : base("Ticket Database")
		{
		}
						
		/// <summary>
		/// Posts a ticket for an agent through SDS_POST_TT and returns the new ticket id read from
		/// the NEW_ID OUT parameter. A LoggedInDetails with only AgentId set is the login handed to
		/// the builder. It returns 0 when there is no connection or when anything in the try
		/// throws. In the failure case the message and stack are traced first, so 0 is the only
		/// failure signal and callers must treat it as not posted.
		/// </summary>
		public Int32 PostTicket(Int32 agent_id, String summary, String detail, String reference,String ipaddress,String referrer)
		{
			if ( Connection == null )
			{
				return(0);
			}
			
			// setup a default return value
			Int32 result = 0;
			
			try
			{
				// At least the Ticket ID is
				// needed below.
				result = 0;

				// Setup the command
				Command = Connection.CreateCommand();				
				// The using block disposes the command when the block ends, which is after NEW_ID
				// has been read back.
				using (IDbCommand command = this.Command)
				{
				LoggedInDetails logged = new LoggedInDetails();
				logged.AgentId = agent_id;
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder((ILoggedInDetails)logged, "SDS_POST_TT");
				
				// Add the parameters
				proc.AddINParameter("SUMMARY", DbType.String, 0).Value = summary;
				proc.AddINParameter("DETAIL", DbType.String, 0).Value = detail;
				proc.AddINParameter("REFERENCE", DbType.String, 0).Value = reference;
				proc.AddINParameter("IPADDRESS", DbType.String, 0).Value = ipaddress;
				proc.AddINParameter("REFERRER", DbType.String, 0).Value = referrer;
				
				// NEW_ID must be registered before Generate builds the command. GetIntParameter
				// can read it only after ExecuteNonQuery has run.
				proc.AddOUTParameter("NEW_ID", DbType.Int32).Value = 0;
				proc.Generate(ExecuteMode.ExecuteNonQuery, command);

				command.ExecuteNonQuery();
				
				result = proc.GetIntParameter("NEW_ID");
				}
			}
			catch( Exception e )
			{
				Utils.DebugTrace(Utils.Severity.Trace,"Post TT","   error=["+e.Message+"]");
				Utils.DebugTrace(Utils.Severity.Trace,"Post TT","   stack=["+e.StackTrace+"]");
				result = 0;
			}

			return(result);
		}
		
		/// <summary>
		/// Prepares SDS_INSERT_TT with client, site and raiser ids but does not generate or execute
		/// it. The caller gets the builder to complete, generate and run. Null means either no
		/// connection or a failure while building, and the exception is discarded.
		/// </summary>
		public IStoredProcedureBuilder InsertTicket(LoggedInDetails login, Int32 client, Int32 site, Int32 raisedBy)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_INSERT_TT");
				
				// Add the parameters
				IDataParameter param1 = proc.AddINParameter("CLIENT_ID", DbType.Int32);
				param1.Value = client;
				IDataParameter param2 = proc.AddINParameter("SITE_ID", DbType.Int32);
				param2.Value = site;
				IDataParameter param3 = proc.AddINParameter("RAISED_BY_PERSON_ID", DbType.Int32);
				param3.Value = raisedBy;

				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		/// <summary>
		/// Uses the same prepare-only pattern as InsertTicket for SDS_UPDATE_TT, with CALL_ID added
		/// to pick the ticket. Overload resolution tells it apart from the four-int UpdateTicket
		/// below by parameter count: client, site, raisedBy and callid bind here, while three ints
		/// bind to the SDS_UPDATE_RMA version.
		/// </summary>
		public IStoredProcedureBuilder UpdateTicket(LoggedInDetails login, Int32 client, Int32 site, Int32 raisedBy, Int32 callid)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_UPDATE_TT");
				
				// Add the parameters
				IDataParameter param1 = proc.AddINParameter("CLIENT_ID", DbType.Int32);
				param1.Value = client;
				IDataParameter param2 = proc.AddINParameter("SITE_ID", DbType.Int32);
				param2.Value = site;
				IDataParameter param3 = proc.AddINParameter("RAISED_BY_PERSON_ID", DbType.Int32);
				param3.Value = raisedBy;
				IDataParameter param4 = proc.AddINParameter("CALL_ID", DbType.Int32);
				param4.Value = callid;

				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		/// <summary>
		/// Prepares SDS_UPDATE_STATE_TT with the ticket id and the new status text, which is passed
		/// as given with no size and no check here. The builder comes back unexecuted, or null on
		/// failure.
		/// </summary>
		public IStoredProcedureBuilder ChangeStateTicket(LoggedInDetails login, Int32 callid, String newStatus)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_UPDATE_STATE_TT");
				
				// Add the parameters
				
				proc.AddINParameter("CALL_ID", DbType.Int32).Value = callid;
				proc.AddINParameter("CALL_STATUS", DbType.String).Value = newStatus;
				
				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Shares the UpdateTicket name but targets SDS_UPDATE_RMA and sets RMA_ID instead of a
		/// raiser and call id. Like the other builder methods, it returns the builder unexecuted,
		/// or null.
		/// </summary>
		public IStoredProcedureBuilder UpdateTicket(LoggedInDetails login, Int32 client, Int32 site, Int32 rma)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_UPDATE_RMA");
				
				// Add the parameters
				proc.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
				proc.AddINParameter("SITE_ID", DbType.Int32).Value = site;
				proc.AddINParameter("RMA_ID", DbType.Int32).Value = rma;

				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Runs SDS_GET_TICKET_KEY_VALUES for one call id and hands back the live reader from the
		/// Command created here. Null covers both a missing connection and any failure, so a caller
		/// cannot tell them apart, while a non-null reader with no rows means the procedure
		/// returned nothing.
		/// </summary>
		public IDataReader GetTicketKeyValues(LoggedInDetails login, Int32 ticket)
		{
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_TICKET_KEY_VALUES");
				
				// Add the parameters
				IDataParameter param1 = proc.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
				param1.Value = ticket;
				
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDataReader list = Command.ExecuteReader();
				
				// The pickup caller is responsible for
				// cleaning up the data reader and
				// associated connection.
				return list;				
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Has the same shape as GetTicketKeyValues but runs SDS_GET_TICKET. The shared Command it
		/// creates is reassigned by the next call of any method on this instance.
		/// </summary>
		public IDataReader GetIndividualTicket(LoggedInDetails login, Int32 ticket)
		{
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_TICKET");
				
				// Add the parameters
				IDataParameter param1 = proc.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
				param1.Value = ticket;
				
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDataReader list = Command.ExecuteReader();
				
				// The pickup caller is responsible for
				// cleaning up the data reader and
				// associated connection.
				return list;				
			}
			catch( Exception )
			{
				return null;
			}
		}
		
        /// <summary>
        /// Reads through SDS_GET_RMA_TICKET and sends the ticket id under the same SPECIFIC_CALL_ID
        /// name that the plain ticket read uses.
        /// </summary>
        public IDataReader GetIndividualRmaTicket(LoggedInDetails login, Int32 ticket)
		{
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_RMA_TICKET");
				
				// Add the parameters
				IDataParameter param1 = proc.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
				param1.Value = ticket;
				
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDataReader list = Command.ExecuteReader();
				
				// The pickup caller is responsible for
				// cleaning up the data reader and
				// associated connection.
				return list;				
			}
			catch( Exception )
			{
				return null;
			}
		}

		
		/// <summary>
		/// Adds HISTORIC_CALL_ID next to SPECIFIC_CALL_ID, so the procedure receives both the
		/// ticket id and the historic record id. Failures return null, as in the other readers.
		/// </summary>
		public IDataReader GetIndividualHistoricTicket(LoggedInDetails login, Int32 ticket, Int32 historicId)
		{
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_HISTORIC_TICKET");
				
				// Add the parameters
				IDataParameter param1 = proc.AddINParameter("SPECIFIC_CALL_ID", DbType.Int32);
				param1.Value = ticket;
				IDataParameter param2 = proc.AddINParameter("HISTORIC_CALL_ID", DbType.Int32);
				param2.Value = historicId;
				
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDataReader list = Command.ExecuteReader();
				
				// The pickup caller is responsible for
				// cleaning up the data reader and
				// associated connection.
				return list;				
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Unlike the builder methods, this throws a CalsaViaException on no connection or any
		/// failure instead of returning null.
		/// </summary>
		public DataView GetTicketList(LoggedInDetails login, Int32 callId, Int32 assignedToId, Int32 raisedByPersonId, Int32 siteId, Int32 clientId, string callStatus, string orderBy, DateTime searchBefore, DateTime searchAfter, DateTime modAfter, DateTime openBefore, String galrariaOurRefNo, String galrariaCustRefNo, String callType, String callClass, String serials, String auxFilter, String keyword)
		{
			// This CalsaViaException carries only the method name as its message, while the catch
			// below wraps the caught exception itself.
			if ( Connection == null )
			{
				throw new CalsaViaException("GetTicketList()");
			}
			
			try
			{
				// This command is used to obtain a list of the Tickets in a table
				IStoredProcedureBuilder proc = null;
				// The transaction is begun in both branches and committed only after Fill
				// succeeds. On an exception it is left uncommitted and the wrapped exception
				// propagates.
				IDbTransaction trans = null;
				
				// Setup the command
				
				if ((keyword != null) && (keyword != "") && (keyword.Length > 1))
				{	
					// The text-search procedure is used only when keyword has at least two
					// characters. Null, "" and a single character such as "x" all fall to
					// SDS_GET_TICKET_LIST, while "ab" selects SDS_GET_TICKET_LIST_TEXTSEARCH. The
					// null test guards the Length read, and once keyword is non-null, Length > 1
					// alone decides the branch.
					Command = Connection.CreateCommand();
					
					trans = Connection.BeginTransaction();
					
					proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_TICKET_LIST_TEXTSEARCH");
					
					proc.AddINParameter("CallId", DbType.Int32).Value = callId;
					proc.AddINParameter("AssignedTo", DbType.Int32).Value = assignedToId;
					proc.AddINParameter("RaisedBy", DbType.Int32).Value = raisedByPersonId;
					proc.AddINParameter("SiteId", DbType.Int32).Value = siteId;
					proc.AddINParameter("ClientId", DbType.Int32).Value = clientId;
					// In this branch CallStatus and OrderedBy are added without a size, whereas
					// the plain branch caps both at 10. The other parameters match the plain
					// branch, with Keyword added and capped at 50.
					proc.AddINParameter("CallStatus", DbType.String).Value = callStatus;
					proc.AddINParameter("OrderedBy", DbType.String).Value = orderBy;
					proc.AddINParameter("BeforeDate", DbType.DateTime).Value = searchBefore;
					proc.AddINParameter("AfterDate", DbType.DateTime).Value = searchAfter;
					proc.AddINParameter("ModAfterDate", DbType.DateTime).Value = modAfter;
					proc.AddINParameter("OpenBeforeDate", DbType.DateTime).Value = openBefore;
					proc.AddINParameter("OurRef", DbType.String, 20).Value = galrariaOurRefNo;
					proc.AddINParameter("CustRef", DbType.String, 20).Value = galrariaCustRefNo;
					proc.AddINParameter("CallType", DbType.String, 10).Value = callType;
					proc.AddINParameter("CallClass", DbType.String, 10).Value = callClass;
					proc.AddINParameter("SerialNumber", DbType.String, 250).Value = serials;
					proc.AddINParameter("AuxFilter", DbType.String, 10).Value = auxFilter;
					proc.AddINParameter("Keyword", DbType.String, 50).Value = keyword;					
				}
				else	
				{
					
					Command = Connection.CreateCommand();
					
					trans = Connection.BeginTransaction();
					
					proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_TICKET_LIST");
					
					proc.AddINParameter("CallId", DbType.Int32).Value = callId;
					proc.AddINParameter("AssignedTo", DbType.Int32).Value = assignedToId;
					proc.AddINParameter("RaisedBy", DbType.Int32).Value = raisedByPersonId;
					proc.AddINParameter("SiteId", DbType.Int32).Value = siteId;
					proc.AddINParameter("ClientId", DbType.Int32).Value = clientId;
					proc.AddINParameter("CallStatus", DbType.String, 10).Value = callStatus;
					proc.AddINParameter("OrderedBy", DbType.String, 10).Value = orderBy;
					proc.AddINParameter("BeforeDate", DbType.DateTime).Value = searchBefore;
					proc.AddINParameter("AfterDate", DbType.DateTime).Value = searchAfter;
					proc.AddINParameter("ModAfterDate", DbType.DateTime).Value = modAfter;
					proc.AddINParameter("OpenBeforeDate", DbType.DateTime).Value = openBefore;
					proc.AddINParameter("OurRef", DbType.String, 20).Value = galrariaOurRefNo;
					proc.AddINParameter("CustRef", DbType.String, 20).Value = galrariaCustRefNo;
					proc.AddINParameter("CallType", DbType.String, 10).Value = callType;
					proc.AddINParameter("CallClass", DbType.String, 10).Value = callClass;
					proc.AddINParameter("SerialNumber", DbType.String, 250).Value = serials;
					proc.AddINParameter("AuxFilter", DbType.String, 10).Value = auxFilter;
				}
				// Generate runs once after either branch, so both branches must leave proc and
				// Command set.
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				// The adapter copies the results into the DataSet, so the returned DataView stays
				// usable without an open reader that the caller would have to close.
				IDbDataAdapter da = this.CreateDataAdapter(Command);
								
				DataSet ds = new DataSet("TICKETS");
				da.Fill(ds);
				// Only the first result table is renamed TICKET_LIST and exposed through the view.
				// If the procedure returns no result set, Tables[0] throws and the caller gets a
				// CalsaViaException.
				ds.Tables[0].TableName = "TICKET_LIST";
				trans.Commit();
				// The data view provides a way to view the
				// table and perform operations on the table,
				// including sorting.						
				DataView list = new DataView(ds.Tables["TICKET_LIST"]);
				return list;
			}
			catch( Exception e )
			{
				throw new CalsaViaException(e);
			}
		}
		
		// use the extended version and default to false
		public DataView GetJobNoteList(LoggedInDetails login, int callId, string toDate)
		{
			return GetJobNoteList(login, callId, toDate, false);
		}
		
		/// <summary>
		/// Reads a ticket's notes through SDS_GET_JOB_NOTES, with the cut-off date passed as a
		/// string exactly as supplied. When SuppressInfo is true, a RowFilter hides rows whose
		/// NOTE_TYPE is 'INFO'. Those rows stay in the underlying table and only the view skips
		/// them, so clearing RowFilter brings them back.
		/// </summary>
		public DataView GetJobNoteList(LoggedInDetails login, int callId, string toDate, bool SuppressInfo)
		{
			if ( Connection == null )
			{
				throw new CalsaViaException("GetJobNoteList()");
			}
			
			try
			{
				Command = Connection.CreateCommand();
				IDbTransaction trans = Connection.BeginTransaction();
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_JOB_NOTES");
				proc.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
				proc.AddINParameter("TO_DATE", DbType.String).Value = toDate;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDbDataAdapter da = this.CreateDataAdapter(Command);
				
				DataSet ds = new DataSet("TICKETS");

				da.Fill(ds);
				ds.Tables[0].TableName = "SUPPORT_CALL_NOTES";
				DataView list = new DataView(ds.Tables["SUPPORT_CALL_NOTES"]);
				trans.Commit();
				
				// The filter is set on the in-memory view after the commit, so it issues no
				// further query.
				if(SuppressInfo)
				list.RowFilter = "NOTE_TYPE<>'INFO'";

				return list;
			}
			catch( Exception e )
			{
				throw new CalsaViaException(e);
			}
		}
		
		/// <summary>
		/// Unlike the other reader methods, this one throws CalsaViaException on a missing
		/// connection or any failure instead of returning null. The caller still owns the returned
		/// open reader and must close it.
		/// </summary>
		public IDataReader GetIndividualJobNote(LoggedInDetails login, Int32 client, Int32 site, Int32 callId, Int32 noteId)
		{
			if ( Connection == null )
			{
				throw new CalsaViaException("GetJobNoteList()");
			}
			
			try
			{
				Command = Connection.CreateCommand();
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_JOB_NOTE");
				proc.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
				proc.AddINParameter("SITE_ID", DbType.Int32).Value = site;
				proc.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
				proc.AddINParameter("NOTE_ID", DbType.Int32).Value = noteId;
				proc.Generate(ExecuteMode.ExecuteReader, Command);

				IDataReader note = Command.ExecuteReader();
				return note;
			}
			catch( Exception e )
			{
				throw new CalsaViaException(e);				
			}
		}
		
		/// <summary>
		/// Prepares SDS_CREATE_JOB_NOTE with CallId set and returns the builder for the caller to
		/// complete, generate and execute. It returns null on no connection or failure.
		/// </summary>
		public IStoredProcedureBuilder AddJobNote(LoggedInDetails login, Int32 client, Int32 site, Int32 callId)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_CREATE_JOB_NOTE");
				
				// Add the parameters
				IDataParameter param3 = proc.AddINParameter("CallId", DbType.Int32);
				param3.Value = callId;

				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Prepares SDS_UPDATE_JOB_NOTE keyed by client, site, call and note ids, and returns the
		/// unexecuted builder or null as AddJobNote does. Its parameter names are upper case with
		/// underscores while AddJobNote uses CallId, and each name must match what its own
		/// procedure expects.
		/// </summary>
		public IStoredProcedureBuilder UpdateJobNote(LoggedInDetails login, Int32 client, Int32 site, Int32 callId, Int32 noteId)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_UPDATE_JOB_NOTE");
				
				// Add the parameters
				proc.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
				proc.AddINParameter("SITE_ID", DbType.Int32).Value = site;
				proc.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
				proc.AddINParameter("NOTE_ID", DbType.Int32).Value = noteId;

				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Prepares SDS_CREATE_AUTO_MESSAGE with the call id, message text and reference, adding
		/// the strings with size 0 as PostTicket does. The builder is returned unexecuted, or null
		/// on failure.
		/// </summary>
		public IStoredProcedureBuilder AddNonRepeatAutoMessage(LoggedInDetails login, Int32 callId, String message, String reference)
		{
			
			if ( Connection == null )
			{
				return null;
			}
			
			try
			{
				// Setup the command
				Command = Connection.CreateCommand();				
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_CREATE_AUTO_MESSAGE");
				
				// Add the parameters

				proc.AddINParameter("CallId", DbType.Int32).Value = callId;
				proc.AddINParameter("NoteText", DbType.String, 0).Value = message;
				proc.AddINParameter("NoteReference", DbType.String, 0).Value = reference;

				return proc;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Lists pending notifications through SDS_GET_NOTIFICATIONS without a caller login,
		/// building its own LoggedInDetails from fixed values instead. There is no Connection null
		/// check, so a missing connection fails inside the try and, like any other failure, yields
		/// null.
		/// </summary>
		public DataView NotificationsWaiting()
		{
			try
			{
				LoggedInDetails login = new LoggedInDetails(0,0,0,"","","",true);
				Command = Connection.CreateCommand();
				
				IDbTransaction trans = Connection.BeginTransaction();
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_GET_NOTIFICATIONS");
				
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				
				IDbDataAdapter da = this.CreateDataAdapter(Command);
				
				DataSet ds = new DataSet("NOTIFICATIONS");

				da.Fill(ds);
				ds.Tables[0].TableName = "NOTIFICATIONS";
				// The data view provides a way to view the
				// table and perform operations on the table,
				// including sorting.						
				DataView list = new DataView(ds.Tables["NOTIFICATIONS"]);
				trans.Commit();


				return list;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		/// <summary>
		/// Runs whatever stored procedure name the caller passes in Proc, with CLIENT_ID, SITE_ID
		/// and a PERSON_ID fixed at 0, so the named procedure must declare these inputs. The first
		/// result table is exposed as VIEW_SUPPORT_CALLS, and null is returned on any failure,
		/// including a missing connection.
		/// </summary>
		public DataView ChartGenericGetQueryA(LoggedInDetails login, int client, int site, string Proc)
		{
			try
			{
				Command = Connection.CreateCommand();
				IDbTransaction trans = Connection.BeginTransaction();

				IStoredProcedureBuilder proc 	= this.CreateStoredProcedureBuilder(login, Proc);
				proc.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
				proc.AddINParameter("SITE_ID", DbType.Int32).Value = site;
				proc.AddINParameter("PERSON_ID", DbType.Int32).Value = 0;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDbDataAdapter da = this.CreateDataAdapter(Command);
				
				DataSet ds = new DataSet("TICKETS");
				da.Fill(ds);
				ds.Tables[0].TableName = "VIEW_SUPPORT_CALLS";
				// The data view provides a way to view the
				// table and perform operations on the table,
				// including sorting.						
				DataView list = new DataView(ds.Tables["VIEW_SUPPORT_CALLS"]);
				trans.Commit();
				return list;
			}
			catch( Exception )
			{
				return null;
			}
		}

		/// <summary>
		/// Works like ChartGenericGetQueryA, but the caller also supplies CALL_ID and PERSON_ID.
		/// Its transaction comes from the base class BeginTransaction after Generate, not from
		/// Connection before building as in the other list methods. It is still committed only
		/// after Fill.
		/// </summary>
		public DataView ChartGenericGetQueryB(LoggedInDetails login, int client, int site, int callId, int PersonId, String Proc)
		{
			try
			{
				Command = Connection.CreateCommand();

				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, Proc);
				proc.AddINParameter("CLIENT_ID", DbType.Int32).Value = client;
				proc.AddINParameter("SITE_ID", DbType.Int32).Value = site;
				proc.AddINParameter("CALL_ID", DbType.Int32).Value = callId;
				proc.AddINParameter("PERSON_ID", DbType.Int32).Value = PersonId;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDbTransaction trans = this.BeginTransaction();
				IDbDataAdapter da = this.CreateDataAdapter(Command);
				DataSet ds = new DataSet("TICKETS");
				da.Fill(ds);
				ds.Tables[0].TableName = "VIEW_SUPPORT_CALLS";
				// The data view provides a way to view the
				// table and perform operations on the table,
				// including sorting.						
				DataView list = new DataView(ds.Tables["VIEW_SUPPORT_CALLS"]);
				trans.Commit();
				return list;
			}
			catch( Exception )
			{
				return null;
			}
		}
		
		// Used in the Graphic Reports System for Track Ticket Summaries
		public DataView ChartAccumulativeSummary(LoggedInDetails login, String States, String Period, DateTime start, DateTime end, String clients, String sites, String Proc)
		{
			try
			{
				Command = Connection.CreateCommand();
				IDbTransaction trans = Connection.BeginTransaction();
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, Proc);
				IDataParameter param1 = proc.AddINParameter("argStates", DbType.String);
				param1.Value = States;
				IDataParameter param2 = proc.AddINParameter("argStartDate", DbType.String);
				// Both dates travel as strings in the pattern yyyyMMdd HH:mm. That is a four-digit
				// year, then two-digit month and day with no separators, a space, and a 24-hour
				// hour and minute. Seconds are dropped, so two times within the same minute
				// produce the same string.
				param2.Value = start.ToString("yyyyMMdd HH:mm");
				IDataParameter param3 = proc.AddINParameter("argEndDate", DbType.String);
				param3.Value = end.ToString("yyyyMMdd HH:mm");
				// The client and site lists arrive as single strings and are passed through
				// unchanged for the procedure named by Proc to interpret.
				IDataParameter param4 = proc.AddINParameter("argClientList", DbType.String);
				param4.Value = clients;
				IDataParameter param5 = proc.AddINParameter("argSiteList", DbType.String);
				param5.Value = sites;
				// Period is sent as argGroupBy. Every parameter here uses the arg prefix, unlike
				// the other chart methods, so Proc must name a procedure with this signature.
				IDataParameter param6 = proc.AddINParameter("argGroupBy", DbType.String);
				param6.Value = Period;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				
				IDbDataAdapter da = this.CreateDataAdapter(Command);
				DataSet ds = new DataSet("TICKETS");
				da.Fill(ds);
				if(ds == null)
					throw new Exception("queryResults is NULL");
				ds.Tables[0].TableName = "VIEW_SUPPORT_CALLS";
				// The data view provides a way to view the
				// table and perform operations on the table,
				// including sorting.						
				DataView list = new DataView(ds.Tables["VIEW_SUPPORT_CALLS"]);
				trans.Commit();
				return list;
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Runs SDS_REPORT_ACTIVETICKETS for a date range, client and site strings, one assignee
		/// and a grouping string. It returns the first result table as TICKETS, or null on any
		/// failure, including a missing connection. Unlike the chart summary, the dates go in as
		/// DateTime values, so no string formatting is involved.
		/// </summary>
		public DataView ReportTicketSummary(LoggedInDetails login, DateTime start, DateTime end, String clients, String sites, Int32 assigned_to, String groupby)
		{
			try
			{
				Command = Connection.CreateCommand();
				IDbTransaction trans = Connection.BeginTransaction();
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder((ILoggedInDetails)login, "SDS_REPORT_ACTIVETICKETS");
				proc.AddINParameter("START_DATE", DbType.DateTime).Value = start;
				proc.AddINParameter("END_DATE", DbType.DateTime).Value = end;
				proc.AddINParameter("CLIENTS", DbType.String).Value = clients;
				proc.AddINParameter("SITES", DbType.String).Value = sites;
				proc.AddINParameter("ASSIGNED_TO", DbType.Int32).Value = assigned_to;
				proc.AddINParameter("GROUP_BY", DbType.String).Value = groupby;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDbDataAdapter da = this.CreateDataAdapter(Command);

				DataSet ds = new DataSet("TICKETS");
				da.Fill(ds);
				ds.Tables[0].TableName = "TICKETS";
				DataView list = new DataView(ds.Tables["TICKETS"]);
				trans.Commit();
				return list;
			}
			catch(Exception)
			{
				return null;
			}
		}
		
		/// <summary>
		/// Extends ReportTicketSummary with GROUP_ARG and STATE_LIST and calls
		/// SDS_REPORT_ACTIVETICKETS_ADVANCED. The other parameters, the result naming and the
		/// null-on-failure rule are the same.
		/// </summary>
		public DataView ReportTicketBySummaryAdvanced(LoggedInDetails login, DateTime start, DateTime end, String clients, String sites, Int32 assigned_to, String groupby, String grouparg, String statelist)
		{
			try
			{
				Command = Connection.CreateCommand();
				IDbTransaction trans = Connection.BeginTransaction();
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder((ILoggedInDetails)login, "SDS_REPORT_ACTIVETICKETS_ADVANCED");
				proc.AddINParameter("START_DATE", DbType.DateTime).Value = start;
				proc.AddINParameter("END_DATE", DbType.DateTime).Value = end;
				proc.AddINParameter("CLIENTS", DbType.String).Value = clients;
				proc.AddINParameter("SITES", DbType.String).Value = sites;
				proc.AddINParameter("ASSIGNED_TO", DbType.Int32).Value = assigned_to;
				proc.AddINParameter("GROUP_BY", DbType.String).Value = groupby;
				proc.AddINParameter("GROUP_ARG", DbType.String).Value = grouparg;
				proc.AddINParameter("STATE_LIST", DbType.String).Value = statelist;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDbDataAdapter da = this.CreateDataAdapter(Command);

				DataSet ds = new DataSet("TICKETS");
				da.Fill(ds);
				ds.Tables[0].TableName = "TICKETS";
				DataView list = new DataView(ds.Tables["TICKETS"]);
				trans.Commit();
				return list;
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Runs SDS_REPORT_BILLING with the same inputs as ReportTicketSummary and exposes the
		/// first table as BILLING_BREAKDOWN, inside a DataSet named NOTES.
		/// </summary>
		public DataView ReportBillingBreakdown(LoggedInDetails login, DateTime start, DateTime end, String clients, String sites, Int32 assigned_to, String groupby)
		{
			try
			{
				Command = Connection.CreateCommand();
				IDbTransaction trans = Connection.BeginTransaction();
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(login, "SDS_REPORT_BILLING");
				proc.AddINParameter("START_DATE", DbType.DateTime).Value = start;
				proc.AddINParameter("END_DATE", DbType.DateTime).Value = end;
				proc.AddINParameter("CLIENTS", DbType.String).Value = clients;
				proc.AddINParameter("SITES", DbType.String).Value = sites;
				proc.AddINParameter("ASSIGNED_TO", DbType.Int32).Value = assigned_to;
				// A null groupby becomes an empty string before it is sent, so the procedure
				// receives "" rather than a null value. The other report methods pass groupby
				// through unchanged.
				if (groupby == null) groupby = "";
				proc.AddINParameter("GROUP_BY", DbType.String).Value = groupby;
				proc.Generate(ExecuteMode.ExecuteReader, Command);
				IDbDataAdapter da = this.CreateDataAdapter(Command);

				DataSet ds = new DataSet("NOTES");
				da.Fill(ds);
				ds.Tables[0].TableName = "BILLING_BREAKDOWN";
				
				DataView list = new DataView(ds.Tables["BILLING_BREAKDOWN"]);
				trans.Commit();
				return list;
			}
			catch(Exception)
			{
				return null;
			}
		}
		
		/// <summary>
		/// Creates a ticket from an inbound e-mail through SDS_INSERT_EMAIL_TT, acting as the given
		/// agent, and returns the id read from the NewCallId OUT parameter. A trace line records
		/// sender, subject and agent before the call. It returns 0 when there is no connection or
		/// on any failure, and the exception is discarded.
		/// </summary>
		public Int32 InsertNewEmailTicket(Int32 agent_id, String msgFrom, String msgSubject, String msgText, String ttClass, String ttType)
		{
			if ( Connection == null )
			{
				return(0);
			}
			
			try
			{				
				Utils.DebugTrace(Utils.Severity.Trace,"EMail Subsystem","Inbound new TT from:"+msgFrom+" subject:"+msgSubject+" agent:"+agent_id);
				Command = Connection.CreateCommand();

				LoggedInDetails logged = new LoggedInDetails();
				logged.AgentId = agent_id;
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(logged, "SDS_INSERT_EMAIL_TT");
				proc.AddINParameter("MSG_FROM", DbType.String).Value = msgFrom;
				proc.AddINParameter("MSG_SUBJECT", DbType.String).Value = msgSubject;
				proc.AddINParameter("MSG_MESSAGE", DbType.String).Value = msgText;
				proc.AddINParameter("TT_CLASS", DbType.String).Value = ttClass;
				proc.AddINParameter("TT_TYPE", DbType.String).Value = ttType;
				proc.AddOUTParameter("NewCallId", DbType.Int32);
				proc.Generate(ExecuteMode.ExecuteNonQuery, Command);
				Command.ExecuteNonQuery();
				int rc = proc.GetIntParameter("NewCallId");

				return (rc);
			}
			catch(Exception)
			{
				return(0);
			}
		}
		
		/// <summary>
		/// Adds an e-mail body as a note on an existing ticket through SDS_CREATE_EMAIL_JOB_NOTE,
		/// with both attachment parameters sent as empty strings. It returns the new note id from
		/// the NOTE_ID OUT parameter.
		/// </summary>
		public Int32 AddJobEmailNote(Int32 agent_id, Int32 ticket_id, String msgFrom, String msgSubject, String msgText)
		{
			if ( Connection == null )
			{
				return(0);
			}
			
			try
			{
				Utils.DebugTrace(Utils.Severity.Trace,"EMail Subsystem","Adding attachment note TT#"+ticket_id);
				// The sender is appended after a blank line with the translated ReceivedFrom text.
				// For example, a body "Thanks" from "Support Desk" becomes "Thanks", two newlines,
				// the translation, a space and "Support Desk". The FROM parameter still carries
				// msgFrom on its own.
				msgText = msgText + "\n\n"+LanguageLoader.TranslateDefaultLanguage("ReceivedFrom")+" "+msgFrom;
				
				LoggedInDetails logged = new LoggedInDetails();
				logged.AgentId = agent_id;
				
				Command = Connection.CreateCommand();
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(logged, "SDS_CREATE_EMAIL_JOB_NOTE");
				
				// Add the parameters

				proc.AddINParameter("CALL_ID", DbType.Int32).Value = ticket_id;
				proc.AddINParameter("FROM", DbType.String).Value = msgFrom;
				proc.AddINParameter("SUBJECT", DbType.String).Value = msgSubject;
				proc.AddINParameter("MESSAGE", DbType.String).Value = msgText;
				proc.AddINParameter("ATTACHMENTID", DbType.String).Value = string.Empty;
				proc.AddINParameter("ATTACHMENT", DbType.String).Value = string.Empty;
				proc.AddOUTParameter("NOTE_ID", DbType.Int32);

				proc.Generate(ExecuteMode.ExecuteNonQuery, Command);
				Command.ExecuteNonQuery();

				int noteId = proc.GetIntParameter("NOTE_ID");
				// A NOTE_ID of 0 is turned into an exception, which the catch below maps back to
				// 0. The caller therefore sees 0 both for this case and for every other failure.
				if (noteId == 0)
                 {
                     throw new Exception("Unable to insert note");
                 }
				return (noteId);
			}
			catch(Exception)
			{
				return(0);
			}
		}

        /// <summary>
        /// Works like the first AddJobEmailNote but forwards the caller's attachment id and
        /// attachment strings and writes no trace line. It does not test NOTE_ID for 0 itself, so a
        /// 0 from the procedure is returned as is, which matches what the other overload returns on
        /// failure.
        /// </summary>
        public Int32 AddJobEmailNote(Int32 agent_id, Int32 ticket_id, String msgFrom, String msgSubject, String msgText,String AttachmentId,String Attachment)
		{
			if ( Connection == null )
			{
				return(0);
			}
			
			try
			{

				msgText = msgText + "\n\n" + LanguageLoader.TranslateDefaultLanguage("ReceivedFrom") + " " + msgFrom;
				
				LoggedInDetails logged = new LoggedInDetails();
				logged.AgentId = agent_id;
				
				Command = Connection.CreateCommand();
				
				IStoredProcedureBuilder proc = this.CreateStoredProcedureBuilder(logged, "SDS_CREATE_EMAIL_JOB_NOTE");
				
				// Add the parameters

				proc.AddINParameter("CALL_ID", DbType.Int32).Value = ticket_id;
				proc.AddINParameter("FROM", DbType.String).Value = msgFrom;
				proc.AddINParameter("SUBJECT", DbType.String).Value = msgSubject;
				proc.AddINParameter("MESSAGE", DbType.String).Value = msgText;
				proc.AddINParameter("ATTACHMENTID", DbType.String).Value = AttachmentId;
                proc.AddINParameter("ATTACHMENT", DbType.String).Value = Attachment;
                proc.AddOUTParameter("NOTE_ID", DbType.Int32);

				proc.Generate(ExecuteMode.ExecuteNonQuery, Command);
				Command.ExecuteNonQuery();

				int noteId = proc.GetIntParameter("NOTE_ID");

				return (noteId);
			}
			catch(Exception)
			{
				return(0);
			}
		}
   } // End Class TicketDatabase
} // End Namespace
