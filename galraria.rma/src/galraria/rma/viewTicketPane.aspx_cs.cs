using System;
using System.Data;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// One trouble ticket: raised on panes/tickets/viewTicketPane_Standard.aspx (Mode=Insert), read,
	/// updated and put in another state on panes/tickets/viewTicketPane.aspx, which also lists the
	/// ticket's notes and history and shows its response chart.
	/// </summary>
	public class ViewTicketPane : TicketingTabCommon
	{
		protected BtTextBox txtCallId;
		protected BtTextBox txtShortDescription;
		protected BtTextBox txtFullDescription;
		protected BtDropDownGeneric ddlPriority;
		protected BtDropDownGeneric ddlClass;
		protected BtDropDownCallStatus ddlStatus;
		protected BtDropDownUser ddlOwner;
		protected BtJobNoteGrid grdNotes;
		protected DataGrid grdHistory;
		protected BtTableRowImage imgResponseTimes;

		protected override bool PageLoad_Read()
		{
			base.PageLoad_Read();
			LoadTicket();
			imgResponseTimes.Attributes["src"] = Utils.RelativeSitePath + "/" + Utils.HtmSubSubfolder + "/TeeChart/ResponseTimesSingleTT.aspx?CallId=" + Mode.DbKeys.CallId;

			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				grdNotes.DataSource = db.GetJobNoteList(CurrentLogin, Mode.DbKeys.CallId, "");
				grdNotes.DataBind();
				IDataReader history = db.GetIndividualHistoricTicket(CurrentLogin, Mode.DbKeys.CallId, 0);
				grdHistory.DataSource = history;
				grdHistory.DataBind();
				history.Close();
				db.CloseDatabase();
			}
			return true;
		}

		protected override bool PageLoad_Update()
		{
			LoadTicket();
			return true;
		}

		private void LoadTicket()
		{
			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				IDataReader ticket = db.GetIndividualTicket(CurrentLogin, Mode.DbKeys.CallId);
				if (ticket.Read())
					LoadPageFromDatabase(ticket);
				ticket.Close();
				db.CloseDatabase();
			}
		}

		protected override bool Command_ConfirmInsert()
		{
			if (txtShortDescription.Text.Trim() == "")
			{
				RecordError("txtShortDescription", "summaryrequired");
				return false;
			}
			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				IStoredProcedureBuilder proc = db.InsertTicket(CurrentLogin, CurrentLogin.ClientId, CurrentLogin.SiteId, CurrentLogin.PersonId);
				AddTicketFields(proc);
				proc.AddOUTParameter("NEW_ID", DbType.Int32);
				db.ExecuteStoredProcedure(proc);
				Mode.DbKeys.CallId = proc.GetIntParameter("NEW_ID");
				db.CloseDatabase();
			}
			RefreshPage("viewTicketPane.aspx");
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			if (txtShortDescription.Text.Trim() == "")
			{
				RecordError("txtShortDescription", "summaryrequired");
				return false;
			}
			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				IStoredProcedureBuilder proc = db.UpdateTicket(CurrentLogin, 0, 0, 0, Mode.DbKeys.CallId);
				AddTicketFields(proc);
				db.ExecuteStoredProcedure(proc);
				db.ExecuteStoredProcedure(db.ChangeStateTicket(CurrentLogin, Mode.DbKeys.CallId, ddlStatus.SelectedValue));
				db.CloseDatabase();
			}
			RefreshPage();
			return true;
		}

		private void AddTicketFields(IStoredProcedureBuilder proc)
		{
			proc.AddINParameter("SHORT_DESCRIPTION", DbType.String).Value = txtShortDescription.Text;
			proc.AddINParameter("FULL_DESCRIPTION", DbType.String).Value = txtFullDescription.Text;
			proc.AddINParameter("CALL_PRIORITY", DbType.String).Value = ddlPriority.SelectedValue;
			proc.AddINParameter("CALL_CLASS", DbType.String).Value = ddlClass.SelectedValue;
			proc.AddINParameter("ASSIGNED_TO", DbType.Int32).Value = ddlOwner.SelectedValueAsInt();
		}
	}
}
