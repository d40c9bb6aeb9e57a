using System;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The Reports tab's pane (panes/reports/reportsPane.aspx): a choice of the report and chart
	/// controls of the page, the status filter, the date range and the letterhead. Show opens the
	/// pane again with them in the address, where the controls read them (Report, FILTER, Start,
	/// End, OPTIONS; an empty date is left out, so the control takes its own); the chosen control
	/// is shown, and PDF writes the chosen report through its RenderPDF.
	/// </summary>
	public class ReportsPane : ReportTabCommon
	{
		protected HtmlForm frmReports;
		protected DropDownList ddlReport;
		protected DropDownList ddlFilter;
		protected TextBox txtStart;
		protected TextBox txtEnd;
		protected CheckBox chkLetterhead;
		protected Button btnShow;
		protected Button btnPdf;

		/// <summary>The chosen report or chart control, or null</summary>
		private Control Report
		{
			get
			{
				string id = Request.QueryString["Report"];
				return id == null ? null : frmReports.FindControl(id);
			}
		}

		protected override bool PageLoad_Read()
		{
			btnShow.Text = Translate("ShowReport");
			btnPdf.Text = Translate("ReportPdf");
			if (!IsPostBack)
			{
				foreach (Control c in frmReports.Controls)
					if (c is BtReportBaseClass || c is BtTeeChart)
						ddlReport.Items.Add(new ListItem(Translate(c.ID), c.ID));
				ddlFilter.DataSource = Utils.OpenXmlFile("ReportStatusFilter.xml", "");
				ddlFilter.DataTextField = "label";
				ddlFilter.DataValueField = "value";
				ddlFilter.DataBind();
				CultureInfo us = new CultureInfo("en-US");
				txtStart.Text = Request.QueryString["Start"] ?? DateTime.Now.AddMonths(-3).ToString("G", us);
				txtEnd.Text = Request.QueryString["End"] ?? DateTime.Now.ToString("G", us);
				if (Request.QueryString["Report"] != null)
					ddlReport.SelectedValue = Request.QueryString["Report"];
				if (Request.QueryString["FILTER"] != null)
					ddlFilter.SelectedValue = Request.QueryString["FILTER"];
				chkLetterhead.Checked = Utils.Contains("LETTERHEAD", Request.QueryString["OPTIONS"] ?? "");
			}
			if (Report != null)
				Report.Visible = true;
			return true;
		}

		protected void btnShow_Click(object sender, EventArgs e)
		{
			// a date is read as the report controls read it; the error of one they cannot read is shown
			foreach (TextBox date in new TextBox[] { txtStart, txtEnd })
				try
				{
					if (date.Text != "")
						DateTime.Parse(date.Text, new CultureInfo("en-US", true), DateTimeStyles.NoCurrentDateDefault);
				}
				catch (FormatException ex)
				{
					SetErrorMessage(HttpUtility.HtmlEncode(date.Text + ": " + ex.Message));
					return;
				}
			Response.Redirect("reportsPane.aspx?Mode=Read&Report=" + HttpUtility.UrlEncode(ddlReport.SelectedValue)
				+ "&FILTER=" + HttpUtility.UrlEncode(ddlFilter.SelectedValue)
				+ (txtStart.Text == "" ? "" : "&Start=" + HttpUtility.UrlEncode(txtStart.Text))
				+ (txtEnd.Text == "" ? "" : "&End=" + HttpUtility.UrlEncode(txtEnd.Text))
				+ (chkLetterhead.Checked ? "&OPTIONS=LETTERHEAD" : "") + "&Organisation=0&Customer=0");
		}

		protected void btnPdf_Click(object sender, EventArgs e)
		{
			MethodInfo renderPdf = Report == null ? null : Report.GetType().GetMethod("RenderPDF");
			if (renderPdf == null)
				return;
			Response.Clear();
			Response.ContentType = "application/pdf";
			Response.AppendHeader("Content-Disposition", "attachment; filename=\"" + Report.ID + ".pdf\"");
			renderPdf.Invoke(Report, new object[] { Response.OutputStream });
			Response.End();
		}
	}
}
