using System;
using System.Data;
using System.Web.UI.WebControls;
using CalsaVia.Interfaces;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// A notice of the Welcome tab (panes/welcome/viewNoticePane.aspx): read (Mode=Read&amp;notice,
	/// BtTextBoxNotice's link), posted (Mode=Insert, WelcomeTabCommon.AddBroadcastMessageUrl) and
	/// updated (Mode=Update&amp;notice).
	/// </summary>
	public class ViewNoticePane : WelcomeTabCommon
	{
		protected BtTextBox txtNoticeId;
		protected BtDropDownGeneric ddlNoticeType;
		protected BtTextBox txtMessage;
		protected Button btnConfirmInsert;
		protected Button btnConfirmUpdate;
		protected HyperLink lnkUpdate;

		protected override bool PageLoad_Read()
		{
			btnConfirmInsert.Visible = false;
			btnConfirmUpdate.Visible = false;
			lnkUpdate.Text = Translate("Update");
			lnkUpdate.NavigateUrl = "viewNoticePane.aspx?Mode=Update" + Mode.DbKeys.GenerateQueryString();
			lnkUpdate.Visible = Mode.PageAllowsUpdate;
			return LoadNotice();
		}

		protected override bool PageLoad_Insert()
		{
			btnConfirmInsert.Text = Translate("Notice-Post");
			btnConfirmUpdate.Visible = false;
			lnkUpdate.Visible = false;
			return true;
		}

		protected override bool PageLoad_Update()
		{
			btnConfirmInsert.Visible = false;
			btnConfirmUpdate.Text = Translate("Notice-Save");
			lnkUpdate.Visible = false;
			return LoadNotice();
		}

		/// <summary>Fills the fields from the notice of the page's key, if the login sees it</summary>
		private bool LoadNotice()
		{
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetIndividualNotice(CurrentLogin, Mode.DbKeys.Notice);
			bool found = reader != null && reader.Read();
			if (found)
				LoadPageFromDatabase(reader);
			if (reader != null)
				reader.Close();
			db.CloseDatabase();
			return found;
		}

		protected override bool Command_ConfirmInsert()
		{
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.InsertNotice(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer);
			cmd.AddINParameter("TYPE", DbType.String).Value = GetSelection("ddlNoticeType");
			cmd.AddINParameter("MESSAGE", DbType.String).Value = GetTextBoxChar("txtMessage");
			IDataParameter noteId = cmd.AddOUTParameter("NOTE_ID", DbType.Int32);
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			Mode.DbKeys.Notice = Convert.ToInt32(noteId.Value);
			RefreshPage();
			return true;
		}

		protected override bool Command_ConfirmUpdate()
		{
			UserDatabase db = new UserDatabase();
			db.OpenDatabase();
			IStoredProcedureBuilder cmd = db.UpdateNotice(CurrentLogin, Mode.DbKeys.Organisation, Mode.DbKeys.Customer, Mode.DbKeys.Notice);
			cmd.AddINParameter("TYPE", DbType.String).Value = GetSelection("ddlNoticeType");
			cmd.AddINParameter("MESSAGE", DbType.String).Value = GetTextBoxChar("txtMessage");
			db.ExecuteStoredProcedure(cmd);
			db.CloseDatabase();
			RefreshPage();
			return true;
		}
	}
}
