using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The release panes of the downloads tree (panes/uploads/view&lt;Type&gt;Details.aspx and
	/// viewUploadNew.aspx): a release file's details with its download and download log (Read with
	/// ID) and its status, or a new release entry with the element slots of UploadTypes.xml (Insert,
	/// or viewUploadNew; a release that has its entry already gets its title, subject and summary
	/// updated) and the upload tool button.
	/// </summary>
	public class ViewReleaseDetails : UploadTabCommon
	{
		protected Panel pnlDetails;
		protected Panel pnlNew;
		protected Literal litDetails;
		protected Label lblMessage;
		protected TextBox txtReleaseString;
		protected TextBox txtTitle;
		protected TextBox txtSubject;
		protected TextBox txtSummary;
		protected BtDropDownList ddlStatus;

		// a release file is shown by its ID; without one the pane makes a new entry
		private bool IsNewEntry
		{
			get { return ReleaseId == 0; }
		}

		protected override bool PageLoad_Read()
		{
			pnlNew.Visible = IsNewEntry;
			pnlDetails.Visible = !IsNewEntry;
			if (IsNewEntry)
			{
				if (!IsPostBack)
				{
					txtReleaseString.Text = ReleaseString;
					DataRow entry = ReleaseEntry();
					if (entry != null)
					{
						txtTitle.Text = entry["TITLE"].ToString();
						txtSubject.Text = entry["SUBJECT"].ToString();
						txtSummary.Text = entry["SUMMARY"].ToString();
					}
				}
				return true;
			}
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			IDataReader r = dd.GetReleaseInfo(CurrentLogin, ReleaseId);
			StringBuilder s = new StringBuilder();
			if (r.Read())
			{
				foreach (string field in new string[] { "RELEASE_STRING", "CLASSIFICATION", "CATEGORY", "TITLE", "SUBJECT", "SUMMARY", "STATUS", "FILE_NAME", "POSTED_DATE" })
					s.Append("<tr><td class=\"Legend\">" + Translate("Uploads-" + field) + "</td><td>" + HttpUtility.HtmlEncode(r[field].ToString()) + "</td></tr>\n");
				SetDdl(ddlStatus, r["STATUS"].ToString());
			}
			r.Close();
			dd.CloseDatabase();
			litDetails.Text = s.ToString();
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			return PageLoad_Read();
		}

		protected override bool PageLoad_Update()
		{
			return PageLoad_Read();
		}

		// a release file's status, changed as BtDropDownReleaseFileStatus allows
		protected override bool Command_ConfirmUpdate()
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			UploadElementDescriptor entry = Entry(dd);
			entry.status = ddlStatus.SelectedValue;
			bool done = dd.UpdateReleaseInformation(CurrentLogin, ReleaseId, entry);
			dd.CloseDatabase();
			return done;
		}

		/// <summary>The element slots of the release still empty: a file name box each</summary>
		public string SlotRows
		{
			get
			{
				StringBuilder s = new StringBuilder();
				foreach (UploadElementDescriptor slot in Slots())
					if (slot != null)
						s.Append("<tr title=\"" + HttpUtility.HtmlEncode(slot.ToolTip) + "\"><td class=\"Legend\">" + HttpUtility.HtmlEncode(slot.Legend)
							+ " (" + HttpUtility.HtmlEncode(slot.Filter) + ")</td><td><input type=\"text\" name=\"slot_" + HttpUtility.HtmlEncode(slot.category) + "\"></td></tr>\n");
				return s.ToString();
			}
		}

		private UploadElementDescriptor[] Slots()
		{
			try
			{
				DownloadsDatabase dd = new DownloadsDatabase();
				dd.OpenDatabase();
				DataTable existing = dd.GetReleases(CurrentLogin, txtReleaseString.Text, Classification).Tables[0];
				dd.CloseDatabase();
				return LordaLiaUK.ReleaseSpecifier.Create(Descriptor()).CreateDescriptors(existing);
			}
			catch (Exception)
			{
				return new UploadElementDescriptor[0];
			}
		}

		// the release's own entry (its PERMISSIONS row), null while the release has none
		private DataRow ReleaseEntry()
		{
			if (txtReleaseString.Text == "")
				return null;
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			DataRowCollection rows = dd.GetReleases(CurrentLogin, txtReleaseString.Text, Classification, "PERMISSIONS").Tables[0].Rows;
			dd.CloseDatabase();
			return rows.Count == 0 ? null : rows[0];
		}

		private UploadElementDescriptor Descriptor()
		{
			UploadElementDescriptor desc = new UploadElementDescriptor();
			desc.releaseString = txtReleaseString.Text;
			desc.classification = Classification;
			desc.title = txtTitle.Text;
			desc.subject = txtSubject.Text;
			desc.summary = txtSummary.Text;
			return desc;
		}

		// The release's PERMISSIONS entry (updated if it exists) and an element row for each slot given a file
		protected override bool Command_ConfirmInsert()
		{
			try
			{
				UploadElementDescriptor[] slots = Slots();
				IReleaseSpecifier2 spec = LordaLiaUK.ReleaseSpecifier.Create(Descriptor());
				DownloadsDatabase dd = new DownloadsDatabase();
				dd.OpenDatabase();
				UploadElementDescriptor release = spec.FormatDescriptor(Descriptor());
				if (dd.InsertReleaseInformation(CurrentLogin, release) == -1)
				{
					// the entry exists: its status and permissions stay
					DataRow entry = ReleaseEntry();
					release.status = entry["STATUS"].ToString();
					release.permissions = entry["PERMISSIONS"].ToString();
					if (!dd.UpdateReleaseInformation(CurrentLogin, Convert.ToInt32(entry["ID"]), release))
						throw new Exception(Translate("Uploads-ReleaseNotSaved"));
				}
				foreach (UploadElementDescriptor slot in slots)
					if (slot != null && Request.Form["slot_" + slot.category] != null && Request.Form["slot_" + slot.category] != "")
					{
						slot.fileName = Request.Form["slot_" + slot.category];
						slot.title = txtTitle.Text;
						slot.status = "visible";
						dd.InsertReleaseInformation(CurrentLogin, slot);
					}
				dd.CloseDatabase();
				lblMessage.Text = Translate("Uploads-ReleaseSaved");
				return true;
			}
			catch (Exception ex)
			{
				lblMessage.Text = HttpUtility.HtmlEncode(ex.Message);
				return false;
			}
		}

		// Hands the file to the licence's download page through the download cookie, and logs the download
		protected override bool Command_DownloadFile()
		{
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			IDataReader r = dd.GetReleaseInfo(CurrentLogin, ReleaseId);
			if (!r.Read())
			{
				r.Close();
				dd.CloseDatabase();
				return false;
			}
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize(ms, new string[] { r["FILE_NAME"].ToString(), r["FILE_PATH"].ToString(), r["RELEASE_STRING"].ToString(), r["CATEGORY"].ToString() });
			r.Close();
			ms.Position = 0;
			Response.Cookies.Add(dd.ToCookie("magic_version3", ms));
			dd.LogDownloadMade(CurrentLogin, ReleaseId);
			dd.CloseDatabase();
			Response.Redirect(dd.DownloadUrl);
			return true;
		}
	}
}
