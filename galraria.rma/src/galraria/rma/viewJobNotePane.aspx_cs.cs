using System;
using System.Data;
using System.IO;
using System.Web.UI.HtmlControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// One note of a ticket (panes/tickets/viewJobNotePane.aspx): added (Mode=Insert) or read and
	/// changed, with a file attached; the file is kept in AttachmentDir as "&lt;ticket&gt;_&lt;file&gt;".
	/// </summary>
	public class ViewJobNotePane : TicketingTabCommon
	{
		protected BtTextBox txtCallId;
		protected BtTextBox txtNoticeId;
		protected BtTextBox txtNoteText;
		protected HtmlInputFile fileAttachment;

		protected override bool PageLoad_Read()
		{
			base.PageLoad_Read();
			LoadNote();
			return true;
		}

		protected override bool PageLoad_Update()
		{
			LoadNote();
			return true;
		}

		private void LoadNote()
		{
			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				IDataReader note = db.GetIndividualJobNote(CurrentLogin, 0, 0, Mode.DbKeys.CallId, Mode.DbKeys.Notice);
				if (note.Read())
					LoadPageFromDatabase(note);
				note.Close();
				db.CloseDatabase();
			}
		}

		/// <summary>Saves the posted file beside the ticket's other attachments; its name, or "" without one</summary>
		private string SaveAttachment()
		{
			if (fileAttachment.PostedFile == null || fileAttachment.PostedFile.FileName == "")
				return "";
			string name = Path.GetFileName(fileAttachment.PostedFile.FileName);
			fileAttachment.PostedFile.SaveAs(Path.Combine(Utils.sParameter("AttachmentDir"), Mode.DbKeys.CallId + "_" + name));
			return name;
		}

		protected override bool Command_ConfirmInsert()
		{
			// in Insert mode no box holds the ticket's number: it stays in the pane's address
			Mode.DbKeys.CallId = Utils.ToInt(Request.QueryString["callid"]);
			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				IStoredProcedureBuilder proc = db.AddJobNote(CurrentLogin, 0, 0, Mode.DbKeys.CallId);
				proc.AddINParameter("NOTE_TEXT", DbType.String).Value = txtNoteText.Text;
				proc.AddINParameter("ATTACHMENT", DbType.String).Value = SaveAttachment();
				proc.AddOUTParameter("NOTE_ID", DbType.Int32);
				db.ExecuteStoredProcedure(proc);
				db.CloseDatabase();
			}
			RefreshPage("viewTicketPane.aspx");
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				IStoredProcedureBuilder proc = db.UpdateJobNote(CurrentLogin, 0, 0, Mode.DbKeys.CallId, Mode.DbKeys.Notice);
				proc.AddINParameter("NOTE_TEXT", DbType.String).Value = txtNoteText.Text;
				proc.AddINParameter("ATTACHMENT", DbType.String).Value = SaveAttachment();
				db.ExecuteStoredProcedure(proc);
				db.CloseDatabase();
			}
			return true;
		}
	}
}
