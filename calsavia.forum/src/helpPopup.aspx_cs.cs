using System;
using System.Web.UI.WebControls;
using solsania.components;

namespace calsavia.forum {
	/// <summary>
	/// The forum pane (rma_htm/panes/btforum/helpPopup.aspx, opened through Frame.aspx by
	/// BtPopupHelpButton): the tree of the forum chosen from Forums.xml (forum 0, the help, when
	/// none is given), its messages opening in viewForumMessageFrame.
	/// </summary>
	public class HelpPopup : PageCommon {
		protected BtDropDownForum ddlForumId;
		protected Button btnView;
		protected BtForumTree treeForum;

		protected new void Page_Load(object sender, System.EventArgs e) {
			base.Page_Load(sender, e);
			btnView.Text = Translate("Forum");
			treeForum.PopulateNodes();
		}
	}
}
