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

		protected override bool PageLoad_Read()
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			grdDownloadLog.DataSource = dd.GetDownloadLog(CurrentLogin, ReleaseId);
			grdDownloadLog.DataBind();
			dd.CloseDatabase();
			return true;
		}
	}
}
