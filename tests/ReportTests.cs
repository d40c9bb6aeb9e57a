using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using solsania.components;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Report output: the report grid's HTML and a report's PDF export.
	/// </summary>
	public class ReportTests : IDisposable
	{
		/// <summary>A fake request must not outlive its test</summary>
		public void Dispose()
		{
			HttpContext.Current = null;
		}

		[Fact]
		public void ReportGridRendersTheDataSetAsAnHtmlTable()
		{
			// Bound the way the access log report binds its query result.
			DataSet results = new DataSet();
			DataTable table = results.Tables.Add("ACCESS_LOG");
			table.Columns.Add("USER_NAME");
			table.Columns.Add("LOGINS", typeof(int));
			table.Rows.Add("alice", 3);
			table.Rows.Add("bob", 12);
			BtReportDataGrid grid = new BtReportDataGrid();
			// Outside a hosted site the client id mode cannot come from web.config.
			grid.ClientIDMode = ClientIDMode.AutoID;
			grid.DataSource = results;
			grid.AutoGenerateColumns = true;
			grid.DataBind();
			StringWriter html = new StringWriter();
			grid.RenderControl(new HtmlTextWriter(html));

			string page = html.ToString().Replace("\r", "").Replace("\n", "").Replace("\t", "");
			Assert.Contains("font-size:XX-Small", page);
			Assert.Contains("<tr><td>USER_NAME</td><td>LOGINS</td></tr>", page);
			Assert.Contains("<tr><td>bob</td><td>12</td></tr>", page);
		}

		[Fact]
		public void ReportPdfExportIsAPdfWithTheReportTitle()
		{
			// No database is reachable here: the report writes its title and the error that stopped it.
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
			MemoryStream pdf = new MemoryStream();
			new BtReportActiveTickets().RenderPDF(pdf);

			byte[] bytes = pdf.ToArray();
			Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(bytes, 0, 5));
			string path = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(path, bytes);
				Assert.StartsWith("Active Tickets by Reseller\nERROR - ", PdfText(path).Trim());
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// The text of a PDF file, read by pdftotext (poppler-utils).
		/// </summary>
		private static string PdfText(string path)
		{
			ProcessStartInfo start = new ProcessStartInfo("pdftotext", "\"" + path + "\" -");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
