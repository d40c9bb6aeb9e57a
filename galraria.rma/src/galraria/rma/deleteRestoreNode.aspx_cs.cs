using System;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// Deletes or restores a release node of a classification (panes/uploads/deleteRestoreNode.aspx).
	/// </summary>
	public class DeleteRestoreNode : UploadTabCommon
	{
		protected TextBox txtNode;
		protected Label lblMessage;

		private void MarkNode(ReleaseDeletedStatus status)
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			dd.MarkReleaseDeletedStatus(CurrentLogin, txtNode.Text, Classification, status);
			dd.CloseDatabase();
			lblMessage.Text = Translate("Uploads-Node-" + status);
		}

		protected override bool Command_ConfirmDelete()
		{
			MarkNode(ReleaseDeletedStatus.deleted);
			return true;
		}

		protected void btnRestore_Click(object sender, EventArgs e)
		{
			MarkNode(ReleaseDeletedStatus.visible);
		}
	}
}
