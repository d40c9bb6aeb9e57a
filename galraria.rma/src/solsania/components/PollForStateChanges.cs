/*
 * Scans open tickets and adds automatic warning messages when jeopardy or initial-response
 * thresholds are crossed. PollNow runs MainPollCode, which returns at once if
 * ContractNotifications is FALSE. Otherwise, at most once per JeopardyInterval minutes, it reads
 * active tickets and routes each one by NOTIFY_UNIT to the days or percent handler. On every poll
 * it also reads new tickets for the initial-response check. Static SentLog and IrSentLog remember,
 * per call id, the level already sent, so a warning is not repeated on each poll.
 */
using System;
using CalsaVia;

namespace solsania.components
{
	public class PollForStateChanges
	{
		/// <summary>
		/// Flags are read once and upper-cased; only FALSE counts as off, so any other value turns
		/// on contract polling or turns off the named notifications.
		/// </summary>
		private static string  ContractNotifications=galraria.rma.Utils.sParameter("ContractNotifications", "False").ToUpper();
		private static string DisableJeopardyNotifications=galraria.rma.Utils.sParameter("DisableJeopardyNotifications", "False").ToUpper();
		private static string DisableIRTNotifications=galraria.rma.Utils.sParameter("DisableIRTNotifications", "False").ToUpper();

		/// <summary>
		/// Starts one hour back so the first poll runs the jeopardy pass whenever JeopardyInterval
		/// is 60 or less.
		/// </summary>
		private static DateTime LastTimeJeopardyPolled = DateTime.Now.AddHours(-1);
		private static int JeopardyInterval = galraria.rma.Utils.iParameter("JeopardyInterval", 5);
		/// <summary>
		/// Percent of the target time after which a warning is sent. Example: 66 with a 60-minute
		/// target gives 60*66/100 = 39 by integer division, so the warning fires once the current
		/// time passes 39 minutes.
		/// </summary>
		private static int IrtWarningThreshold = galraria.rma.Utils.iParameter("IrtWarningThresholdPercent", 66);
		/// <summary>
		/// Maps CALL_ID to the last jeopardy level sent, "A" or "B"; both jeopardy handlers share
		/// it.
		/// </summary>
		private static System.Collections.Hashtable SentLog=new System.Collections.Hashtable();
		private static System.Collections.Hashtable IrSentLog=new System.Collections.Hashtable();

		/// <summary>
		/// Creating an instance clears both logs, so warnings already sent can be sent again.
		/// </summary>
		public PollForStateChanges()
		{
			SentLog = new System.Collections.Hashtable();
			IrSentLog = new System.Collections.Hashtable();
		}


		public static void PollNow()
		{
			galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Trace,"", "Polling for State Changes");
			MainPollCode();		
			return;
		}

		private static void MainPollCode()
		{
			if(ContractNotifications.ToUpper()=="FALSE")
				return;
		#region Initialise
			try
			{
				// One login object serves both passes; it is given agent id 100 and SYSADM access
				// before each ticket query.
				LoggedInDetails lg = new LoggedInDetails(1,1,1,"","","",true);
				// The timestamp is updated only after every row is handled. Because the handlers
				// rethrow, one failing row leaves the timer unchanged, and the whole pass runs
				// again on the next poll.
				if(((System.DateTime.Now - LastTimeJeopardyPolled).TotalMinutes >= JeopardyInterval)  && DisableJeopardyNotifications.ToUpper()=="FALSE")
				{
					TicketDatabase td = new TicketDatabase();
					System.Data.DataView dv;
					string Notify;
					using(td)
					{
						// keep track of the one who is logged in
						lg.AgentId=100;
						lg.AccessLevel="SYSADM";
						td.OpenDatabase();
						dv = 
							td.GetTicketList(lg, 0, 0, 0, 0,0,"JOBS-ACTIV","SORT-DATE", 
								new DateTime(2020, 1, 1),new DateTime(1900,1,1),new DateTime(1900,1,1),new DateTime(2020,1,1), "", "", "", "","", "TT,RM,FR,", "");
						foreach(System.Data.DataRowView row in dv)
						{
							// Rows whose NOTIFY_UNIT is neither DAYS nor PERCENT are skipped.
							Notify = row["NOTIFY_UNIT"].ToString().ToUpper();
							if(Notify=="DAYS")
								DealWithJeopardy_Days(lg, row);
							else if(Notify=="PERCENT")
								DealWithJeopardy_Percent(lg, row);
						}
						
						LastTimeJeopardyPolled = System.DateTime.Now;
					}
					td.CloseDatabase();
				}
				// Unlike the jeopardy pass, this runs on every poll, with no interval check.
				if(DisableIRTNotifications=="FALSE")
				{
					TicketDatabase td1 = new TicketDatabase();
					System.Data.DataView dv;
					using(td1)
					{
						// keep track of the one who is logged in
						lg.AgentId=100;
						lg.AccessLevel="SYSADM";
						td1.OpenDatabase();
						dv = 
							td1.GetTicketList(lg, 0, 0, 0, 0,0,"JOBS-NEW","SORT-DATE", 
								new DateTime(2020, 1, 1),new DateTime(1900,1,1),new DateTime(1900,1,1),new DateTime(2020,1,1), "", "", "", "","", "TT,MT,", "");
						foreach(System.Data.DataRowView row in dv)
						{
							DealWithInitialResponseTargets(lg, row);
						}
						
					}
					td1.CloseDatabase();
				}
			}
			catch(Exception exp)
			{
				// Failures are rethrown with only the message text kept, which ends the poll and
				// skips any remaining tickets.
				throw new Exception("In MainPollCode, Error " + exp.Message);
			}
		#endregion
		}

		/// <summary>
		/// Red when JEOPARDY is at or below NOTIFY_B, otherwise yellow when at or below NOTIFY_A. A
		/// message goes out only if SentLog does not already hold that level, so moving A to B and
		/// back to A sends three messages. Example: JEOPARDY 2, NOTIFY_B 1 and NOTIFY_A 3 is not
		/// red (2 &gt; 1) but is yellow, so a "JA" message is sent. Non-numeric values, "0" and
		/// values below -1 are ignored.
		/// </summary>
		private static void DealWithJeopardy_Days(LoggedInDetails CurrentLogin, System.Data.DataRowView row)
		{
			try
			{
				// should only have actual values
				string CallID = row["CALL_ID"].ToString();
				string notifyA = row["NOTIFY_A"].ToString();
				string notifyB = row["NOTIFY_B"].ToString();
				string Jeopardy = row["JEOPARDY"].ToString();
				if(!galraria.rma.Utils.IsNumeric(Jeopardy) || Jeopardy=="0")	// Yellow not used for ResTime
					return;
				int Jeo = Convert.ToInt32(Jeopardy);
				if(Jeo < -1)
					return;
				bool red=false;
				if(galraria.rma.Utils.IsNumeric(notifyB))
				{
					int redThreshold = System.Convert.ToInt32(notifyB);
					if(Jeo <= redThreshold)
					{
						red = true;
						// Comes down to "the last level sent for this call is not B".
						if(SentLog[CallID]==null || (SentLog[CallID]!=null && ((string)SentLog[CallID]).ToString()!="B"))
						{
							SentLog[CallID]="B";
							TicketDatabase td = new TicketDatabase();
							using(td)
							{
								string txt = LanguageLoader.Translate( "JeopardyWarningB");;
								td.OpenDatabase();
								CalsaVia.Interfaces.IStoredProcedureBuilder spBuilder = td.AddNonRepeatAutoMessage(CurrentLogin, System.Convert.ToInt32(CallID), txt, "JB");
								td.ExecuteStoredProcedure( spBuilder );
								td.CloseDatabase();
							}
						}
					}
				}
				if(!red && galraria.rma.Utils.IsNumeric(notifyA))
				{
					int yellow = Convert.ToInt32(notifyA);
					if(Jeo <= yellow)
					{
						if(SentLog[CallID]==null || (SentLog[CallID]!=null && ((string)SentLog[CallID]).ToString()!="A"))
						{
							SentLog[CallID]="A";
							TicketDatabase td = new TicketDatabase();
							using(td)
							{
								string txt = LanguageLoader.Translate( "JeopardyWarningA");;
								td.OpenDatabase();
								CalsaVia.Interfaces.IStoredProcedureBuilder spBuilder = td.AddNonRepeatAutoMessage(CurrentLogin, System.Convert.ToInt32(CallID), txt, "JA");
								td.ExecuteStoredProcedure( spBuilder );
								td.CloseDatabase();
							}
						}
					}
				}
			}
			catch(Exception exp)
			{
				throw new Exception("DealWithJeopardy Error - " + exp.Message + "\n" + exp.StackTrace);
			}
		}

		/// <summary>
		/// Same flow as the days handler, but thresholds count as passed when JEOPARDY is greater
		/// than them. Example: JEOPARDY 80, NOTIFY_A 50 and NOTIFY_B 90 is not red but is yellow,
		/// so "JA" is sent.
		/// </summary>
		private static void DealWithJeopardy_Percent(LoggedInDetails CurrentLogin, System.Data.DataRowView row)
		{
			try
			{
				// should only have actual values
				
				string CallID = row["CALL_ID"].ToString();
				string notifyA = row["NOTIFY_A"].ToString();
				string notifyB = row["NOTIFY_B"].ToString();
				string Jeopardy = row["JEOPARDY"].ToString();
				if(!galraria.rma.Utils.IsNumeric(Jeopardy) || Jeopardy=="0")	// Yellow not used for ResTime
					return;
				int Jeo = Convert.ToInt32(Jeopardy);
				// Catches text such as "00", which passes the numeric check and is not the literal
				// "0" but still parses to zero.
				if(Jeo==0)
					return;
				bool red=false;
				if(galraria.rma.Utils.IsNumeric(notifyB))
				{
					int redThreshold = System.Convert.ToInt32(notifyB);
					if(Jeo > redThreshold)
					{
						red = true;
						if(SentLog[CallID]==null || (SentLog[CallID]!=null && ((string)SentLog[CallID]).ToString()!="B"))
						{
							SentLog[CallID]="B";
							TicketDatabase td = new TicketDatabase();
							using(td)
							{
								string txt = LanguageLoader.Translate( "JeopardyWarningB");;
								td.OpenDatabase();
								CalsaVia.Interfaces.IStoredProcedureBuilder spBuilder = td.AddNonRepeatAutoMessage(CurrentLogin, System.Convert.ToInt32(CallID), txt, "JB");
								td.ExecuteStoredProcedure( spBuilder );
								td.CloseDatabase();
							}
						}
					}
				}
				if(!red && galraria.rma.Utils.IsNumeric(notifyA))
				{
					int yellow = Convert.ToInt32(notifyA);
					if(Jeo > yellow)
					{
						if(SentLog[CallID]==null || (SentLog[CallID]!=null && ((string)SentLog[CallID]).ToString()!="A"))
						{
							SentLog[CallID]="A";
							TicketDatabase td = new TicketDatabase();
							using(td)
							{
								string txt = LanguageLoader.Translate( "JeopardyWarningA");;
								td.OpenDatabase();
								CalsaVia.Interfaces.IStoredProcedureBuilder spBuilder = td.AddNonRepeatAutoMessage(CurrentLogin, System.Convert.ToInt32(CallID), txt, "JA");
								td.ExecuteStoredProcedure( spBuilder );
								td.CloseDatabase();
							}
						}
					}
				}
			}
			catch(Exception exp)
			{
				throw new Exception("DealWithJeopardy Error - " + exp.Message + "\n" + exp.StackTrace);
			}
		}

		/// <summary>
		/// METRIC_A holds the current initial-response minutes and IR_TARGET the target. IrSentLog
		/// only ever stores "IR", so each call id is warned at most once until the logs are reset.
		/// Errors are logged rather than rethrown, so one bad row does not stop the pass.
		/// </summary>
		private static void DealWithInitialResponseTargets(LoggedInDetails CurrentLogin, System.Data.DataRowView row)
		{
			//select CALL_ID ID, dbo.fnAddDays(CREATIONTS, IR_TARGET) TARGET, IR_TARGET, METRIC_A, CREATIONTS, CALL_STATUS from TTCALL with (NOLOCK) where CALL_STATUS='JOBS-NEW' order by TARGET

			///  metric A is now the the current initialResponse Time;
			try
			{
				// should only have actual values
				
				string CallID = row["CALL_ID"] != null ? row["CALL_ID"].ToString():"0";
				string CurrentInitRespMinutes = row["METRIC_A"] != null ? row["METRIC_A"].ToString():"0";
				string TargetInitRespMinutes = row["IR_TARGET"] != null ? row["IR_TARGET"].ToString():"0";
				string Status = row["CALL_STATUS"] != null ? row["CALL_STATUS"].ToString():"";

				int targetMinutes = galraria.rma.Utils.ToInt(TargetInitRespMinutes);
				int curtMinutes = galraria.rma.Utils.ToInt(CurrentInitRespMinutes);

				if(targetMinutes > 0 && curtMinutes > 0 && ( curtMinutes > targetMinutes*IrtWarningThreshold/100) )
				{
					if(IrSentLog[CallID]==null || (IrSentLog[CallID]!=null && ((string)IrSentLog[CallID]).ToString()!="IR"))
					{
						IrSentLog[CallID]="IR";
						TicketDatabase td = new TicketDatabase();
						using(td)
						{
							string txt = LanguageLoader.Translate( "IRTWarningMessage");
							// [TARGET] and [TIME] in the translated text become compact elapsed
							// times. If no translation exists, the returned code has no
							// placeholders and is posted unchanged.
							txt = txt.Replace("[TARGET]", galraria.rma.Utils.ShowCompactElapsedTime(0, 0, targetMinutes));
							txt = txt.Replace("[TIME]", galraria.rma.Utils.ShowCompactElapsedTime(0, 0, curtMinutes));
							
							td.OpenDatabase();
							CalsaVia.Interfaces.IStoredProcedureBuilder spBuilder = td.AddNonRepeatAutoMessage(CurrentLogin, System.Convert.ToInt32(CallID), txt, "IR");
							td.ExecuteStoredProcedure( spBuilder );
							td.CloseDatabase();
						}
					}
				}
			}
			catch(Exception exp)
			{
				galraria.rma.Utils.DebugTrace(galraria.rma.Utils.Severity.Critical,"","DealWithInitialResponse Error - " + exp.Message + "\n" + exp.StackTrace);
			}
		}
	}

}
