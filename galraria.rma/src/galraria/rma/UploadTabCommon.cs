/*
 * Base page for the upload tab. It reads the release string, release ID, classification and match
 * pattern from the query string, and loads a release row into a descriptor. It also handles the
 * download-log and upload-tool buttons. The upload-tool handler records an upload lease for the
 * current login before it sends the user to the tool's URL, and Page_Load redirects to the session
 * page when the login check fails.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using solsania.components;

namespace galraria.rma
{
	public class UploadTabCommon:solsania.components.PageCommon
	{
		public UploadTabCommon()
		{
		}

		public string ReleaseString
		{
			get
			{
				// Release string is used to determine WHERE the user is going, for the upload tools
				string rs = Request.QueryString["RELEASE_STRING"];
				// An empty RELEASE_STRING is folded into null, so callers only need to test for
				// null; an absent parameter is already null.
				if(rs == "")
					rs = null;
				return rs;
			}
		}
		public int ReleaseId
		{
			get
			{
				// Convert.ToInt32 of a null string gives 0, so a missing ID reads as release 0,
				// while non-numeric text throws FormatException.
				return Convert.ToInt32(Request.QueryString["ID"]);
			}
		}

		// the release row of ID as a descriptor (without its file name, which an update then keeps)
		protected UploadElementDescriptor Entry(DownloadsDatabase dd)
		{
			// dd must already be open. Only the first row is read; when there is none, the
			// descriptor comes back with its fields left at their defaults.
			System.Data.IDataReader r = dd.GetReleaseInfo(CurrentLogin, ReleaseId);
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
				// Convert.ToInt32 throws if FILE_SIZE is DBNull, so a row without a size fails
				// here.
				desc.fileSize = Convert.ToInt32(r["FILE_SIZE"]);
				desc.errors = r["ERRORS"].ToString();
			}
			r.Close();
			return desc;
		}


		public string Classification
		{
			get
			{
				string c = Request.QueryString["CLASSIFICATION"];
				// Unlike ReleaseString, a missing classification becomes the empty string and
				// never null.
				if(c == null) c = "";
				return c;
			}
		}

		public System.Text.RegularExpressions.Regex Match
		{
			get
			{
				string mstr = Request.QueryString["MATCH"];
				// A missing or empty MATCH throws instead of matching everything. The two-second
				// timeout makes a slow pattern throw RegexMatchTimeoutException when matching,
				// rather than run on.
				if(mstr==null || mstr == "") throw new Exception("Invalid match");
				return new System.Text.RegularExpressions.Regex(mstr, RegexOptions.None, TimeSpan.FromSeconds(2));
			}
		}

        #region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			base.OnInit(e);
		}
		override protected void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}

		#region GLOBAL HEADER AND FOOTER SETTINGS
		protected void Page_Load(object sender, System.EventArgs e)
		{
			base.Page_Load(sender,e);
			if (!CheckLogin())
			{
                System.Web.HttpContext.Current.Response.Redirect("../common/session.aspx");
				}
			}

		// Show the download log for this release
		public virtual void btnDownloadLog_Click(object sender, System.EventArgs e) {
			Response.Redirect("viewDownloadLogs.aspx?ID=" + ReleaseId);
		}
		public virtual void btnUploadTool_Click(object sender, System.EventArgs e)
		{
			// The lease is written and the connection closed before Redirect, because Redirect
			// ends the response and no later line would run.
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			dd.InsertUserUploadLease(CurrentLogin, ReleaseString, Classification);
			dd.CloseDatabase();
			Response.Redirect(dd.UploadToolUrl);
		}

		#endregion
		#endregion
	}
}
