using System;
using System.Web.UI.WebControls;
using solsania.components;

namespace calsavia.forum {
	/// <summary>
	/// A forum message (rma_htm/panes/btforum/viewForumMessage.aspx) in the tree's
	/// viewForumMessageFrame: read, a new topic or a reply (Mode=Insert, forumMessageId empty or
	/// the message replied to) and an edit (Mode=Update).
	/// </summary>
	public class ViewForumMessage : ViewHelpMessage {
		protected Button btnConfirmInsert;
		protected Button btnConfirmUpdate;
		protected HyperLink lnkReply;
		protected HyperLink lnkEdit;

		protected override bool PageLoad_Read() {
			btnConfirmInsert.Visible = false;
			btnConfirmUpdate.Visible = false;
			string keys = "&forumId=" + Mode.DbKeys.ForumId + "&forumMessageId=" + Mode.DbKeys.ForumMessageId;
			lnkReply.Text = Translate("Forum-Reply");
			lnkReply.NavigateUrl = "viewForumMessage.aspx?Mode=Insert" + keys;
			lnkEdit.Text = Translate("Forum-Edit");
			lnkEdit.NavigateUrl = "viewForumMessage.aspx?Mode=Update" + keys;
			lnkEdit.Visible = Mode.PageAllowsUpdate;
			return LoadMessage();
		}

		protected override bool PageLoad_Insert() {
			btnConfirmInsert.Text = Translate("Forum-Post");
			btnConfirmUpdate.Visible = false;
			lnkReply.Visible = false;
			lnkEdit.Visible = false;
			return true;
		}

		protected override bool PageLoad_Update() {
			btnConfirmInsert.Visible = false;
			btnConfirmUpdate.Text = Translate("Forum-Save");
			lnkReply.Visible = false;
			lnkEdit.Visible = false;
			return LoadMessage();
		}

		protected override bool Command_ConfirmInsert() {
			ForumDatabase db = new ForumDatabase();
			db.OpenDatabase();
			string id = db.CreateForumMessage(CurrentLogin, Mode.DbKeys.ForumId, Mode.DbKeys.ForumMessageId, GetTextBoxChar("txtSubject"), GetTextBoxChar("txtMessage"));
			db.CloseDatabase();
			RefreshPage("viewForumMessage.aspx?forumMessageId=" + id);
			return true;
		}

		protected override bool Command_ConfirmUpdate() {
			ForumDatabase db = new ForumDatabase();
			db.OpenDatabase();
			db.UpdateForumMessage(CurrentLogin, GetTextBoxChar("txtType"), Mode.DbKeys.ForumId, Mode.DbKeys.ForumMessageId, GetTextBoxChar("txtSubject"), GetTextBoxChar("txtMessage"));
			db.CloseDatabase();
			RefreshPage("viewForumMessage.aspx?forumMessageId=" + Mode.DbKeys.ForumMessageId);
			return true;
		}
	}
}
