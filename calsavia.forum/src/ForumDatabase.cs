/*
 * Runs the forum's stored procedures that read, create and update messages. Each call builds a
 * fresh command on the base Database's shared Command property, adds parameters through a
 * stored-procedure builder and executes it. A failure inside the try is written to debug output
 * and becomes a null result. Argument checks that come before the try throw to the caller. A
 * returned reader stays tied to that command, and the caller closes it.
 */
using System;
using solsania.components;

using CalsaVia.Interfaces;

using System.Diagnostics;
using System.Data;
using System.Data.Common;

namespace calsavia.forum {
	public class ForumDatabase : Database, IDisposable {

		public ForumDatabase() : base("Forum Database") {}

		/// <summary>
		/// Errors from closing are swallowed, so Dispose itself does not throw.
		/// </summary>
		public void Dispose() {
			try {
				base.CloseDatabase();
			} catch {
			}
		}

		/// <summary>
		/// Fills the caller's DataView with the first result table instead of returning a reader.
		/// If anything fails, the view's table is left as it was.
		/// </summary>
		public void GetMessages(LoggedInDetails myDetails,  int forumId,  string messageId,  string parentId, ref DataView returnVal) {
			// A message identifier must begin with its parent identifier: parent "12" with message
			// "12.4" passes, while "13.1" throws. The check runs only when both are given. It sits
			// outside the try, so the exception reaches the caller.
			if (messageId != null && parentId != null && !messageId.StartsWith(parentId))
				throw new Exception("Ill matching parent and message Identifiers (" + parentId + "->" + messageId +")");

			try {
				DataSet	ds = new DataSet();
				base.Command = this.Connection.CreateCommand();
				IStoredProcedureBuilder spb = base.CreateStoredProcedureBuilder(myDetails, "SDS_PROC_GET_FORUM_MESSAGE");
		
				IDataParameter pFORUM_IDENTIFIER		= spb.AddINParameter("FORUM_IDENTIFIER", DbType.Int32 );
				pFORUM_IDENTIFIER.Value = forumId;

				IDataParameter pMESSAGE_IDENTIFIER		= spb.AddINParameter("MESSAGE_IDENTIFIER", DbType.String, 50 );
				pMESSAGE_IDENTIFIER.Value = messageId;
		
				IDataParameter pMESSAGE_PARENT			= spb.AddINParameterNullable("MESSAGE_PARENT", DbType.String, 50 );
				pMESSAGE_PARENT.Value = parentId;
		
				IDataParameter pDATED					= spb.AddINParameterNullable("LTU", DbType.String, 40 );

				spb.Generate (ExecuteMode.ExecuteReader, Command);
			    IDbDataAdapter d = CreateDataAdapter(Command);
				d.Fill(ds);

				returnVal.Table = ds.Tables[0];

			} catch (Exception e2) {
				System.Diagnostics.Debug.Write("DownloadsDatabase::GetMessages() ERROR (person="+myDetails.PersonId+") " + e2.Message);
			}
		}


		/// <summary>
		/// These overloads pass null identifiers and DateTime.MinValue for the arguments that are
		/// left out.
		/// </summary>
		public IDataReader GetMessages(LoggedInDetails myDetails,  int forumId, DateTime afterDate) {
			return GetMessages(myDetails,  forumId, null, null, afterDate);
		}
		public IDataReader GetMessages(LoggedInDetails myDetails,  int forumId) {
			return GetMessages(myDetails,  forumId, null, null, DateTime.MinValue);
		}
		public IDataReader GetMessages(LoggedInDetails myDetails,  int forumId, string messageId, string parentId) {
			return GetMessages(myDetails,  forumId, messageId, parentId, DateTime.MinValue);
		}
		/// <summary>
		/// Returns an open reader on the command, or null after logging any failure. The prefix
		/// rule is the same as in the DataView overload.
		/// </summary>
		public IDataReader GetMessages(LoggedInDetails myDetails,  int forumId, string messageId, string parentId, DateTime afterDate) {
			if (messageId != null && parentId != null && !messageId.StartsWith(parentId))
				throw new Exception("Ill matching parent and message Identifiers (" + parentId + "->" + messageId +")");

			try {
				base.Command = this.Connection.CreateCommand();
				IStoredProcedureBuilder spb = base.CreateStoredProcedureBuilder(myDetails, "SDS_PROC_GET_FORUM_MESSAGE");
		
				IDataParameter		pFORUM_IDENTIFIER		= spb.AddINParameter("FORUM_IDENTIFIER", DbType.Int32 );
				pFORUM_IDENTIFIER.Value = forumId;

				IDataParameter		pMESSAGE_IDENTIFIER		= spb.AddINParameter("MESSAGE_IDENTIFIER", DbType.String, 50 );
				pMESSAGE_IDENTIFIER.Value = messageId;
		
				IDataParameter		pMESSAGE_PARENT			= spb.AddINParameterNullable("MESSAGE_PARENT", DbType.String, 50 );
				pMESSAGE_PARENT.Value = parentId;
		
				// afterDate is sent as the LTU parameter. The tree passes DateTime.MinValue when
				// no date filter is chosen.
				IDataParameter		pDATED					= spb.AddINParameterNullable("LTU", DbType.DateTime );
				pDATED.Value = afterDate;

				spb.Generate (ExecuteMode.ExecuteReader, Command);
				return Command.ExecuteReader();

			} catch (Exception e2) {
				System.Diagnostics.Debug.Write("DownloadsDatabase::GetMessages() ERROR (person="+myDetails.PersonId+") " + e2.Message);
				return null;
			}


		}


		/// <summary>
		/// Inserts a message and returns the identifier that the procedure writes to its output
		/// parameter, or null if anything inside the try fails. A null subject or message throws
		/// before any database work.
		/// </summary>
		public string CreateForumMessage(LoggedInDetails myDetails, int forumId, string parentId, string subject, string message) {

			if (subject == null || message == null) 
				throw new Exception("subject or message cannot be null");

			try {
				base.Command = this.Connection.CreateCommand();
				IStoredProcedureBuilder spb = base.CreateStoredProcedureBuilder(myDetails, "SDS_PROC_CREATE_FORUM_MESSAGE");
		
				IDataParameter		pFORUM_IDENTIFIER		= spb.AddINParameter("FORUM_IDENTIFIER", DbType.Int32 );
				pFORUM_IDENTIFIER.Value = forumId;
		
				IDataParameter		pMESSAGE_PARENT			= spb.AddINParameter("MESSAGE_PARENT", DbType.String, 50 );
				// Empty and null parent identifiers are both sent as null, so "" and null insert
				// the message with the same parent value.
				pMESSAGE_PARENT.Value = (parentId==""?null:parentId);
		
				IDataParameter		pAUTHOR					= spb.AddINParameter("AUTHOR", DbType.String, 50 );
				pAUTHOR.Value = myDetails.RealName;
		
				IDataParameter		pSUBJECT				= spb.AddINParameter("SUBJECT", DbType.String, 256 );
				pSUBJECT.Value = subject;
		
				IDataParameter		pMESSAGE				= spb.AddINParameter("MESSAGE", DbType.String, 8000 );
				pMESSAGE.Value = message;

				IDataParameter		pMESSAGEid				= spb.AddOUTParameter("MESSAGE_IDENTIFIER", DbType.String  );
				spb.Generate (ExecuteMode.ExecuteNonQuery, Command);
				Command.ExecuteNonQuery();

				// Convert.ToString turns a DBNull output into an empty string, not null.
				return Convert.ToString(pMESSAGEid.Value);

			} catch (Exception e2) {
				System.Diagnostics.Debug.Write("DownloadsDatabase::GetReleaseInfo() ERROR (person="+myDetails.PersonId+") " + e2.Message);
				return null;
			}
		}


		/// <summary>
		/// Updates a message's type, author, subject and body by its identifier and returns the
		/// output identifier. The author is set from the current login's RealName.
		/// </summary>
		public string UpdateForumMessage(LoggedInDetails myDetails, string messageType,  int forumId, string forumMessageId,  string subject, string message) {

			if (subject == null || message == null) 
				throw new Exception("subject or message cannot be null");

			try {
				base.Command = this.Connection.CreateCommand();
				IStoredProcedureBuilder spb = base.CreateStoredProcedureBuilder(myDetails, "SDS_PROC_UPDATE_FORUM_MESSAGE");
		
				IDataParameter		pFORUM_IDENTIFIER		= spb.AddINParameter("FORUM_IDENTIFIER", DbType.Int32 );
				pFORUM_IDENTIFIER.Value = forumId;
		
				IDataParameter		pMESSAGE_IDENTIFIER		= spb.AddINParameter("MESSAGE_IDENTIFIER", DbType.String, 50 );
				pMESSAGE_IDENTIFIER.Value = forumMessageId;

				IDataParameter		pTYPE					= spb.AddINParameter("TYPE", DbType.String, 10 );
				pTYPE.Value = messageType;
		
				IDataParameter		pAUTHOR					= spb.AddINParameter("AUTHOR", DbType.String, 50 );
				pAUTHOR.Value = myDetails.RealName;
		
				IDataParameter		pSUBJECT				= spb.AddINParameter("SUBJECT", DbType.String, 256 );
				pSUBJECT.Value = subject;
		
				IDataParameter		pMESSAGE				= spb.AddINParameter("MESSAGE", DbType.String, 8000 );
				pMESSAGE.Value = message;

				IDataParameter		pMESSAGEid				= spb.AddOUTParameter("MESSAGE_IDENTIFIER", DbType.String  );
				spb.Generate (ExecuteMode.ExecuteNonQuery, Command);
				Command.ExecuteNonQuery();

				// Unlike the create call, an output that is not a string, such as DBNull, gives
				// null here.
				return pMESSAGEid.Value as string;

			} catch (Exception e2) {
				System.Diagnostics.Debug.Write("DownloadsDatabase::GetReleaseInfo() ERROR (person="+myDetails.PersonId+") " + e2.Message);
				return null;
			}
		}

	}
}
