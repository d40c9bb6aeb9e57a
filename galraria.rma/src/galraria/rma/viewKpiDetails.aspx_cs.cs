using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The KPI panes of the KPI tree (panes/uploads/viewKpiDetails.aspx, viewKpiNew.aspx): a posted
	/// KPI's details (Read with ID), or a new token a customer site posts its KPI files with (Insert).
	/// </summary>
	public class ViewKpiDetails : UploadTabCommon
	{
		protected Panel pnlDetails;
		protected Panel pnlNew;
		protected Literal litDetails;
		protected DropDownList ddlSite;
		protected TextBox txtToken;
		protected Label lblMessage;

		protected override bool PageLoad_Read()
		{
			pnlNew.Visible = ReleaseId == 0;
			pnlDetails.Visible = ReleaseId != 0;
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			if (ReleaseId == 0 && ddlSite.Items.Count == 0)
			{
				IDataReader r = dd.GetCustomerList(CurrentLogin, 0);
				while (r.Read())
					ddlSite.Items.Add(new ListItem(r["CLIENT_NAME"] + " / " + r["SITE_NAME"], r["CLIENT_ID"] + "," + r["SITE_ID"]));
				r.Close();
			}
			else if (ReleaseId != 0)
			{
				StringBuilder s = new StringBuilder();
				foreach (DataRow row in dd.GetKeyPerformanceIndicators(CurrentLogin, ReleaseId).Tables[0].Rows)
					foreach (string field in new string[] { "CLIENT_NAME", "SITE_NAME", "CATEGORY", "NAMED", "POSTED_DATE" })
						s.Append("<tr><td class=\"Legend\">" + Translate("Uploads-" + field) + "</td><td>" + HttpUtility.HtmlEncode(row[field].ToString()) + "</td></tr>\n");
				litDetails.Text = s.ToString();
			}
			dd.CloseDatabase();
			return true;
		}

		protected override bool PageLoad_Insert()
		{
			return PageLoad_Read();
		}

		// the token's PERMISSIONS entry for the chosen site
		protected override bool Command_ConfirmInsert()
		{
			string[] ids = ddlSite.SelectedValue.Split(',');
			DownloadsDatabase dd = new DownloadsDatabase();
			dd.OpenDatabase();
			string error = dd.PostKpi(CurrentLogin, "PERMISSIONS", Convert.ToInt32(ids[0]), Convert.ToInt32(ids[1]), txtToken.Text, ids[1]);
			dd.CloseDatabase();
			lblMessage.Text = error == null ? Translate("Uploads-TokenSaved") : HttpUtility.HtmlEncode(error);
			return error == null;
		}
	}
}
