using System;
using System.Collections;
using System.Data;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The permissions of a release (panes/uploads/viewUploadDetails.aspx?ID=): the customer sites
	/// allowed to see it, kept in its PERMISSIONS entry.
	/// </summary>
	public class ViewUploadDetails : UploadTabCommon
	{
		protected BtListBoxPermissions lstPermissions;
		protected Literal litRelease;

		// the release's PERMISSIONS entry as a descriptor
		private UploadElementDescriptor Entry(DownloadsDatabase dd)
		{
			IDataReader r = dd.GetReleaseInfo(CurrentLogin, ReleaseId);
			UploadElementDescriptor desc = new UploadElementDescriptor();
			if (r.Read())
			{
				desc.releaseString = r["RELEASE_STRING"].ToString();
				desc.classification = r["CLASSIFICATION"].ToString();
				desc.category = r["CATEGORY"].ToString();
				desc.subCategory = r["SUB_CATEGORY"].ToString();
				desc.name = r["NAME"].ToString();
				desc.title = r["TITLE"].ToString();
				desc.subject = r["SUBJECT"].ToString();
				desc.summary = r["SUMMARY"].ToString();
				desc.status = r["STATUS"].ToString();
				desc.permissions = r["PERMISSIONS"].ToString();
				desc.fileName = null;
				desc.fileType = r["FILE_TYPE"].ToString();
				desc.fileSize = Convert.ToInt32(r["FILE_SIZE"]);
				desc.errors = r["ERRORS"].ToString();
			}
			r.Close();
			return desc;
		}

		protected override bool PageLoad_Read()
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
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
			UploadElementDescriptor entry = Entry(dd);
			entry.permissions = lstPermissions.SelectedValues;
			bool done = dd.UpdateReleaseInformation(CurrentLogin, ReleaseId, entry);
			dd.CloseDatabase();
			return done;
		}
	}
}
