using System;
using System.Data;
using solsania.components;

namespace calsavia.forum {
	/// <summary>
	/// A help message (rma_htm/panes/btforum/viewHelpMessage.aspx?Mode=Read&amp;forumId&amp;forumMessageId),
	/// opened from a HELP node of the forum tree.
	/// </summary>
	public class ViewHelpMessage : PageCommon {
		protected override bool PageLoad_Read() {
			return LoadMessage();
		}

		/// <summary>Fills the fields from the message of the page's keys</summary>
		protected bool LoadMessage() {
			ForumDatabase db = new ForumDatabase();
			db.OpenDatabase();
			IDataReader reader = db.GetMessages(CurrentLogin, Mode.DbKeys.ForumId, Mode.DbKeys.ForumMessageId, null);
			bool found = reader != null && reader.Read();
			if (found)
				LoadPageFromDatabase(reader);
			if (reader != null)
				reader.Close();
			db.CloseDatabase();
			return found;
		}
	}
}
