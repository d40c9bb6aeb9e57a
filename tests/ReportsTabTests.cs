using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Xunit;

namespace Tests
{
	/// <summary>The Reports tab's pane, its charts and graphs, as the administrator uses them.</summary>
	static class ReportsTab
	{
		public const string Pane = "/helpdesk/rma_htm/panes/reports/reportsPane.aspx?Mode=Read";

		/// <summary>The URL of a path on the instance</summary>
		public static string At(SiteFixture site, string path)
		{
			return new Uri(new Uri(site.TabPage), HttpUtility.HtmlDecode(path)).ToString();
		}

		/// <summary>Chooses a report (or chart) on the pane with the status filter and dates (else the pane's), and shows it.</summary>
		public static string Show(SiteFixture site, Browser b, string report, string filter = "JOBS-ALL", string start = null, string end = null)
		{
			string page = b.Get(At(site, Pane));
			return b.Post("ddlReport", report, "ddlFilter", filter,
				"txtStart", start ?? HttpUtility.HtmlDecode(Regex.Match(page, "value=\"([^\"]*)\" name=\"txtStart\"").Groups[1].Value),
				"txtEnd", end ?? HttpUtility.HtmlDecode(Regex.Match(page, "value=\"([^\"]*)\" name=\"txtEnd\"").Groups[1].Value), "btnShow", "Show");
		}

		/// <summary>Posts the last page's form and returns the response's bytes (a download).</summary>
		public static byte[] PostBytes(Browser b, params string[] fields)
		{
			StringBuilder body = new StringBuilder();
			foreach (string hidden in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
				body.Append(hidden).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(
					Regex.Match(b.Page, "id=\"" + hidden + "\" value=\"([^\"]*)\"").Groups[1].Value))).Append('&');
			for (int i = 0; i < fields.Length; i += 2)
				body.Append(HttpUtility.UrlEncode(fields[i])).Append('=').Append(HttpUtility.UrlEncode(fields[i + 1])).Append('&');
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(b.Url);
			req.CookieContainer = (CookieContainer)typeof(Browser).GetField("cookies", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";
			byte[] data = Encoding.UTF8.GetBytes(body.ToString());
			using (Stream s = req.GetRequestStream())
				s.Write(data, 0, data.Length);
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
			using (MemoryStream m = new MemoryStream())
			{
				res.GetResponseStream().CopyTo(m);
				return m.ToArray();
			}
		}

		public static bool IsPng(byte[] data)
		{
			return data.Length > 8 && data[0] == 0x89 && Encoding.ASCII.GetString(data, 1, 3) == "PNG";
		}

		/// <summary>Adds an organisation with one customer site, named after it.</summary>
		public static void AddSite(SiteFixture site, string name)
		{
			site.Sql("INSERT INTO client (agent_id, client_name) VALUES (100, '" + name + "')");
			site.Sql("INSERT INTO site (client_id, site_name) SELECT client_id, '" + name + " site' FROM client WHERE client_name = '" + name + "'");
		}

		/// <summary>A page without its line breaks and tabs</summary>
		public static string Flat(string page)
		{
			return page.Replace("\r", "").Replace("\n", "").Replace("\t", "");
		}

		/// <summary>Raises a ticket at the site of the organisation named, raised by and assigned to the administrator.</summary>
		public static void AddTicket(SiteFixture site, string org, string summary, string status, string priority, string cls, string type = "TT")
		{
			site.Sql("INSERT INTO ttcall (agent_id, client_id, site_id, raised_by_person_id, assigned_to, call_type, call_class, call_status, call_priority, short_description) "
				+ "SELECT 100, c.client_id, s.site_id, 1, 1, '" + type + "', '" + cls + "', '" + status + "', '" + priority + "', '" + summary + "' "
				+ "FROM client c JOIN site s ON s.client_id = c.client_id WHERE c.client_name = '" + org + "'");
		}
	}

	public class ReportsTabTests : IClassFixture<TrialSiteFixture>
	{
		readonly TrialSiteFixture site;

		public ReportsTabTests(TrialSiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Reports, their tickets and the text the report shows for them.</summary>
		[Theory]
		[InlineData("ActiveTickets", "Active Tickets for  Org-ActiveTickets site (2 active tickets)")]
		[InlineData("ActiveTicketsBySupporter", "System Administrator [admin]")]
		[InlineData("GeneralTicketReport", "Report for Org-GeneralTicketReport site (3  active tickets)")]
		[InlineData("TicketsByCategory", "Hardware (")]
		[InlineData("TicketsBySeverity", "High (")]
		[InlineData("TicketsByStatus", "Closed (")]
		[InlineData("TicketsByType", "Trouble ticket (")]
		[InlineData("BillingBreakdown", "Support billing report for <u>Org-BillingBreakdown site</u>")]
		public void ReportListsTheTicketsRaised(string report, string heading)
		{
			string org = "Org-" + report;
			ReportsTab.AddSite(site, org);
			ReportsTab.AddTicket(site, org, "Disk failed " + report, "OPEN", "30", "HW");
			ReportsTab.AddTicket(site, org, "Slow network " + report, "NEW", "10", "NET");
			ReportsTab.AddTicket(site, org, "Old printer " + report, "CLOSED", "20", "HW");
			site.Sql("INSERT INTO support_call_notes (call_id, note_text, hrs_effort_to_add, priority_when_noted) SELECT call_id, 'Replaced the disk', 90, '30' FROM ttcall WHERE short_description = 'Disk failed " + report + "'");

			Browser b = site.SignIn();
			string page = ReportsTab.Show(site, b, report);
			Assert.Contains(heading, page);
			Assert.Contains("Disk failed " + report, page);
			if (report == "BillingBreakdown")
				Assert.Contains("Replaced the disk", page);
			else if (report == "ActiveTickets")
				Assert.DoesNotContain("Old printer " + report, page);
			else
				Assert.Contains("Old printer " + report, page);
			// a site without tickets gives its connection back too
			ReportsTab.AddSite(site, org + "-Empty");
			ReportsTab.Show(site, b, report);
			long connections = site.Connections();
			ReportsTab.Show(site, b, report);
			Assert.Equal(connections, site.Connections());
		}

		[Fact]
		public void AccessLogAndAgentReportListTheirRows()
		{
			Browser b = site.SignIn();
			Assert.Matches("<td>admin</td><td>[^<]*</td><td>1</td><td>Signed in</td>", ReportsTab.Flat(ReportsTab.Show(site, b, "AccessLog")));
			Assert.Contains("<td>100</td><td>Helpdesk</td>", ReportsTab.Flat(ReportsTab.Show(site, b, "AgentReport")));
		}

		[Fact]
		public void PdfExportHoldsTheReportsRows()
		{
			ReportsTab.AddSite(site, "Org-Pdf");
			ReportsTab.AddTicket(site, "Org-Pdf", "Keyboard stuck Pdf", "ESC", "20", "HW");
			Browser b = site.SignIn();
			ReportsTab.Show(site, b, "GeneralTicketReport");
			byte[] pdf = ReportsTab.PostBytes(b, "btnPdf", "PDF");

			Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(pdf, 0, 5));
			string text = PdfText(pdf);
			Assert.Contains("Keyboard stuck Pdf", text);
			Assert.Contains("Org-Pdf site", text);
		}

		[Fact]
		public void ChartPngIsDrawnFromTheTickets()
		{
			Browser b = site.SignIn();
			string page = ReportsTab.Show(site, b, "GenericRaisedBySeverity");
			string src = Regex.Match(page, "<img src=\"([^\"]*/TeeChart/GenericRaisedBySeverity.aspx[^\"]*)\"").Groups[1].Value;
			byte[] before = b.GetBytes(ReportsTab.At(site, src));
			ReportsTab.AddSite(site, "Org-Png");
			ReportsTab.AddTicket(site, "Org-Png", "Fan noisy Png", "OPEN", "30", "HW");
			byte[] after = b.GetBytes(ReportsTab.At(site, src));

			Assert.True(ReportsTab.IsPng(before) && ReportsTab.IsPng(after));
			Assert.NotEqual(before, after);
		}

		/// <summary>The CSV's rows of a chart after its page drew it: label, X, Y1.</summary>
		string[] ChartCsv(Browser b, string chart)
		{
			b.GetBytes(ReportsTab.At(site, "/helpdesk/rma_htm/TeeChart/" + chart + ".aspx"));
			b.Get(ReportsTab.At(site, ReportsTab.Pane));
			return Encoding.UTF8.GetString(ReportsTab.PostBytes(b, "btnExport", "Export chart data")).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void CsvExportHoldsTheLastChartsData()
		{
			Browser b = site.SignIn();
			string[] before = ChartCsv(b, "GenericAssignedBySeverity");
			ReportsTab.AddSite(site, "Org-Csv");
			ReportsTab.AddTicket(site, "Org-Csv", "Screen dark Csv", "OPEN", "30", "HW");
			ReportsTab.AddTicket(site, "Org-Csv", "Mouse lost Csv", "NEW", "30", "HW");
			ReportsTab.AddTicket(site, "Org-Csv", "Cable cut Csv", "CLOSED", "30", "NET");
			string[] after = ChartCsv(b, "GenericAssignedBySeverity");

			Assert.Equal("Label,X,Y1", after[0]);
			Assert.Equal(new[] { "Low", "Medium", "High" }, after.Skip(1).Select(l => l.Split(',')[0]));
			// the two active high-priority tickets count; the closed one does not
			Assert.Equal(int.Parse(before[3].Split(',')[2]) + 2, int.Parse(after[3].Split(',')[2]));
			Assert.Equal(before[1], after[1]);
		}

		[Fact]
		public void StaticGraphIsServedAsAPng()
		{
			Browser b = site.SignIn();
			string page = b.Get(ReportsTab.At(site, "/helpdesk/rma_htm/panes/reports/staticGraph.aspx"));
			string src = Regex.Match(page, "<img [^>]*src=\"([^\"]*)\"").Groups[1].Value;
			Assert.EndsWith("staticGraph.aspx?image=staticImageGraph", src);
			Assert.True(ReportsTab.IsPng(b.GetBytes(ReportsTab.At(site, new Uri(src).PathAndQuery))));
			// the image's cookie is spent: the page itself comes back on the next visit
			Assert.Contains("<img", b.Get(ReportsTab.At(site, "/helpdesk/rma_htm/panes/reports/staticGraph.aspx")));
		}

		[Fact]
		public void StatusFilterPicksTheTicketsOfItsStatuses()
		{
			ReportsTab.AddSite(site, "Org-Filter");
			ReportsTab.AddTicket(site, "Org-Filter", "Open one Filter", "OPEN", "10", "SW");
			ReportsTab.AddTicket(site, "Org-Filter", "Escalated one Filter", "ESC", "10", "SW");
			ReportsTab.AddTicket(site, "Org-Filter", "Closed one Filter", "CLOSED", "10", "SW");
			Browser b = site.SignIn();

			string active = ReportsTab.Show(site, b, "GeneralTicketReport", "JOBS-ACTIV");
			Assert.Contains("[Active tickets]", active);
			Assert.Contains("Report for Org-Filter site (2  active tickets)", active);
			Assert.DoesNotContain("Closed one Filter", active);
			string escalated = ReportsTab.Show(site, b, "GeneralTicketReport", "JOBS-ESC");
			Assert.Contains("Escalated one Filter", escalated);
			Assert.DoesNotContain("Open one Filter", escalated);
			string closed = ReportsTab.Show(site, b, "GeneralTicketReport", "JOBS-CLOSE");
			Assert.Contains("Closed one Filter", closed);
			Assert.DoesNotContain("Open one Filter", closed);
		}

		[Fact]
		public void GroupedReportCountsEachGroupsTickets()
		{
			ReportsTab.AddSite(site, "Org-Group");
			Browser b = site.SignIn();
			// from a second after the tickets of the other tests
			System.Threading.Thread.Sleep(1100);
			string start = DateTime.Now.ToString("G", new System.Globalization.CultureInfo("en-US"));
			ReportsTab.AddTicket(site, "Org-Group", "Router down Group", "OPEN", "30", "NET");
			ReportsTab.AddTicket(site, "Org-Group", "Switch hot Group", "OPEN", "10", "NET");
			ReportsTab.AddTicket(site, "Org-Group", "Word crashed Group", "NEW", "30", "SW");

			string page = ReportsTab.Show(site, b, "TicketsByCategory", "JOBS-ALL", start);
			Assert.Contains("Network (2 tickets)", page);
			Assert.Contains("Software (1 ticket)", page);
			Assert.DoesNotContain("Hardware (", page);
			Assert.True(page.IndexOf("Word crashed Group") < page.IndexOf("Network (") && page.IndexOf("Router down Group") > page.IndexOf("Network ("));
			string severity = ReportsTab.Show(site, b, "TicketsBySeverity", "JOBS-ALL", start);
			Assert.Contains("High (2 tickets)", severity);
			Assert.Contains("Low (1 ticket)", severity);
		}

		[Fact]
		public void ReportWithAnEmptyFromDateShowsItsRows()
		{
			ReportsTab.AddSite(site, "Org-NoStart");
			ReportsTab.AddTicket(site, "Org-NoStart", "Fax jammed NoStart", "OPEN", "10", "HW");
			Assert.Contains("Fax jammed NoStart", ReportsTab.Show(site, site.SignIn(), "GeneralTicketReport", "JOBS-ALL", ""));
		}

		[Fact]
		public void DateRangeWithoutTicketsShowsTheTitleAlone()
		{
			string page = ReportsTab.Show(site, site.SignIn(), "GeneralTicketReport", "JOBS-ALL", "1/1/2001", "1/31/2001");
			Assert.Matches("Ticket report [^<]*January 2001 - [^<]*January 2001 \\[All tickets\\]", page);
			Assert.DoesNotContain("ReportHeader", page);
		}

		/// <summary>The text of a PDF, read by pdftotext (poppler-utils).</summary>
		static string PdfText(byte[] pdf)
		{
			string path = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(path, pdf);
				ProcessStartInfo start = new ProcessStartInfo("pdftotext", "\"" + path + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
				using (Process process = Process.Start(start))
				{
					string output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					return output;
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}

	/// <summary>The site with the trial running and the charts in Flash mode.</summary>
	public class FlashChartSiteFixture : SiteFixture
	{
		public FlashChartSiteFixture() : base(true, "<add key=\"BtChartMode\" value=\"Flash2DBarChart\"/>")
		{
		}
	}

	public class FlashChartTests : IClassFixture<FlashChartSiteFixture>
	{
		readonly FlashChartSiteFixture site;

		public FlashChartTests(FlashChartSiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void ChartDataListsTheOpenAndClosedSeries()
		{
			ReportsTab.AddSite(site, "Org-Flash");
			ReportsTab.AddTicket(site, "Org-Flash", "Flash one", "OPEN", "10", "HW");
			ReportsTab.AddTicket(site, "Org-Flash", "Flash two", "NEW", "10", "HW");
			ReportsTab.AddTicket(site, "Org-Flash", "Flash three", "CLOSED", "10", "HW");
			ReportsTab.AddTicket(site, "Org-Flash", "Flash RMA", "RMAOPEN", "10", "HW", "RM");
			Browser b = site.SignIn();
			string page = ReportsTab.Show(site, b, "AccumulativeSummaryTT");
			string data = HttpUtility.UrlDecode(Regex.Match(page, "<PARAM NAME=\"FlashVars\" VALUE=\"DataPath=([^&\"]*)").Groups[1].Value);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(Encoding.UTF8.GetString(b.GetBytes(ReportsTab.At(site, new Uri(data).PathAndQuery))));
			Assert.Equal("Open", doc.SelectSingleNode("/Chart/DataSet/DataSeries[@Index='1']/@Legend").Value);
			Assert.Equal("Closed", doc.SelectSingleNode("/Chart/DataSet/DataSeries[@Index='2']/@Legend").Value);
			Assert.Equal("2", doc.SelectSingleNode("/Chart/DataSet/DataSeries[@Index='1']/DataPoint[last()]/@Y").Value);
			Assert.Equal("1", doc.SelectSingleNode("/Chart/DataSet/DataSeries[@Index='2']/DataPoint[last()]/@Y").Value);
		}
	}

	public class ReportsTabExpiredTrialTests : IClassFixture<SiteFixture>
	{
		readonly SiteFixture site;

		public ReportsTabExpiredTrialTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void ReportsPaneGoesToRestrictedAccess()
		{
			Browser b = site.SignIn();
			Assert.Contains("Access to this page is restricted.", b.Get(ReportsTab.At(site, ReportsTab.Pane)));
			Assert.EndsWith("/panes/common/restrictedaccess.aspx", b.Url);
		}
	}
}
