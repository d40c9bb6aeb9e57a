using System;
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The permissions of a release (panes/uploads/viewUploadDetails.aspx?ID=): the customer sites
	/// allowed to see it, kept in its PERMISSIONS entry; with CLASSIFICATION=kpi, those of a KPI
	/// site's PERMISSIONS row, posted again with its token.
	/// </summary>
	public class ViewUploadDetails : UploadTabCommon
	{
		protected BtListBoxPermissions lstPermissions;
		protected Literal litRelease;

		// the KPI's PERMISSIONS row (CLIENT_ID, SITE_ID, TOKEN, PERMISSIONS)
		private DataRow Kpi(DownloadsDatabase dd)
		{
			return dd.GetKeyPerformanceIndicators(CurrentLogin, ReleaseId).Tables[0].Rows[0];
		}

		protected override bool PageLoad_Read()
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			if (Classification == "kpi")
			{
				DataRow kpi = Kpi(dd);
				litRelease.Text = Server.HtmlEncode("kpi " + kpi["CLIENT_NAME"] + "," + kpi["SITE_NAME"]);
				lstPermissions.DataSource = dd.GetKpiPermissions(CurrentLogin, 0, new ArrayList(kpi["PERMISSIONS"].ToString().Split(',')));
				lstPermissions.DataBind();
				lstPermissions.AllowedValues = kpi["PERMISSIONS"].ToString();
				dd.CloseDatabase();
				return true;
			}
			UploadElementDescriptor entry = Entry(dd);
			litRelease.Text = Server.HtmlEncode(entry.classification + " " + entry.releaseString);
			lstPermissions.DataSource = dd.GetReleasePermissions(CurrentLogin, 0, new ArrayList(entry.permissions.Split(',')));
			lstPermissions.DataBind();
			lstPermissions.AllowedValues = entry.permissions;
			dd.CloseDatabase();
			return true;
		}

		protected override bool PageLoad_Update()
		{
			return PageLoad_Read();
		}

		protected override bool Command_ConfirmUpdate()
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			if (Classification == "kpi")
			{
				DataRow kpi = Kpi(dd);
				string error = dd.PostKpi(CurrentLogin, "PERMISSIONS", Convert.ToInt32(kpi["CLIENT_ID"]), Convert.ToInt32(kpi["SITE_ID"]), kpi["TOKEN"].ToString(), lstPermissions.SelectedValues);
				dd.CloseDatabase();
				return error == null;
			}
			UploadElementDescriptor entry = Entry(dd);
			entry.permissions = lstPermissions.SelectedValues;
			bool done = dd.UpdateReleaseInformation(CurrentLogin, ReleaseId, entry);
			dd.CloseDatabase();
			return done;
		}
	}
}
