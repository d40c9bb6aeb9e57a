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
	/// controls of the page, the status filter and the date range. Show opens the pane again with
	/// them in the address, where the controls read them (Report, FILTER, Start, End); the chosen
	/// control is shown, and PDF writes the chosen report through its RenderPDF.
	/// </summary>
	public class ReportsPane : ReportTabCommon
	{
		protected HtmlForm frmReports;
		protected DropDownList ddlReport;
		protected DropDownList ddlFilter;
		protected TextBox txtStart;
		protected TextBox txtEnd;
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
			}
			if (Report != null)
				Report.Visible = true;
			return true;
		}

		protected void btnShow_Click(object sender, EventArgs e)
		{
			Response.Redirect("reportsPane.aspx?Mode=Read&Report=" + HttpUtility.UrlEncode(ddlReport.SelectedValue)
				+ "&FILTER=" + HttpUtility.UrlEncode(ddlFilter.SelectedValue) + "&Start=" + HttpUtility.UrlEncode(txtStart.Text)
				+ "&End=" + HttpUtility.UrlEncode(txtEnd.Text) + "&Organisation=0&Customer=0");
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
