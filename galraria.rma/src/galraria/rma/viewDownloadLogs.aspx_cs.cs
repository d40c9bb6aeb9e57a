using System;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The download log of a release (panes/uploads/viewDownloadLogs.aspx?ID=).
	/// </summary>
	public class ViewDownloadLogs : UploadTabCommon
	{
		protected BtDownloadLogGrid grdDownloadLog;

		// the log button sends no Mode, so the log is bound on every load
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			grdDownloadLog.DataSource = dd.GetDownloadLog(CurrentLogin, ReleaseId);
			grdDownloadLog.DataBind();
			dd.CloseDatabase();
		}
	}
}
