using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using galraria.upload.webservice;
using Npgsql;
using solsania.components;
using Xunit;

namespace Tests
{
	/// <summary>The site under DevelopmentLicense, the licence that hands out the downloads tree.</summary>
	public class UploadsSiteFixture : SiteFixture
	{
		public UploadsSiteFixture() : base(false, "<add key=\"CALSAVIA_LICENSE\" value=\"CalsaVia\"/>")
		{
		}
	}

	/// <summary>
	/// The Uploads tab: downloads tree, release entries, permissions, file download and its log,
	/// upload tool lease, the upload and KPI web services, delete and restore.
	/// </summary>
	public class UploadsTests : IClassFixture<UploadsSiteFixture>
	{
		readonly UploadsSiteFixture site;

		public UploadsTests(UploadsSiteFixture site)
		{
			this.site = site;
		}

		string Url(string path)
		{
			return new Uri(new Uri(site.TabPage), "/helpdesk/" + path).ToString();
		}

		string Pane(string page)
		{
			return Url("rma_htm/panes/uploads/" + page);
		}

		object Scalar(string sql)
		{
			using (NpgsqlConnection c = new NpgsqlConnection(site.ConnectionString))
			{
				c.Open();
				using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
					return cmd.ExecuteScalar();
			}
		}

		/// <summary>A software release: its PERMISSIONS entry and one element file; returns the file's id</summary>
		int Release(string release, string fileName)
		{
			Scalar("INSERT INTO releases (release_string, classification, category, sub_category, status) VALUES ('" + release + "', 'Software', 'PERMISSIONS', 'PERMISSIONS', 'visible')");
			return (int)Scalar("INSERT INTO releases (release_string, classification, category, sub_category, status, file_name, file_path, title) VALUES ('"
				+ release + "', 'Software', 'BINARIES', 'zip', 'visible', '" + fileName + "', 'software/" + release.Replace('.', '/') + "/', 'Title of " + release + "') RETURNING id");
		}

		/// <summary>Posts the last page's form without following the redirect it answers with</summary>
		static HttpWebResponse PostNoRedirect(Browser b, params string[] fields)
		{
			StringBuilder body = new StringBuilder();
			foreach (string hidden in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
				body.Append(hidden).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(
					Regex.Match(b.Page, "id=\"" + hidden + "\" value=\"([^\"]*)\"").Groups[1].Value))).Append('&');
			for (int i = 0; i < fields.Length; i += 2)
				body.Append(HttpUtility.UrlEncode(fields[i])).Append('=').Append(HttpUtility.UrlEncode(fields[i + 1])).Append('&');
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(b.Url);
			req.CookieContainer = (CookieContainer)typeof(Browser).GetField("cookies", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
			req.AllowAutoRedirect = false;
			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";
			byte[] data = Encoding.UTF8.GetBytes(body.ToString());
			using (Stream s = req.GetRequestStream())
				s.Write(data, 0, data.Length);
			return (HttpWebResponse)req.GetResponse();
		}

		/// <summary>Posts a SOAP 1.1 call to one of the site's web services; returns the response envelope</summary>
		string Soap(string service, string method, string arguments)
		{
			string ns = "http://uploads.example:1120/rma/WebServices/" + service;
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url("WebServices/" + service));
			req.Method = "POST";
			req.ContentType = "text/xml; charset=utf-8";
			req.Headers.Add("SOAPAction", "\"" + ns + "/" + method + "\"");
			byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
				+ method + " xmlns=\"" + ns + "\">" + arguments + "</" + method + "></soap:Body></soap:Envelope>");
			using (Stream s = req.GetRequestStream())
				s.Write(data, 0, data.Length);
			using (WebResponse res = req.GetResponse())
			using (StreamReader r = new StreamReader(res.GetResponseStream()))
				return r.ReadToEnd();
		}

		[Fact]
		public void TreeListsRelease()
		{
			int id = Release("2.7.1.8", "tree.zip");

			string tree = site.SignIn().Get(Pane("uploadsPane.aspx?Mode=Read"));
			Assert.Contains("2.7.1.8", tree);
			Assert.Contains("viewSoftwareDetails.aspx?Mode=Read&amp;ID=" + id, tree);
			Assert.Contains("tree.zip", tree);
			Assert.Contains("target=\"viewUploadDetailsFrame\"", tree);
		}

		[Fact]
		public void NewReleaseEntryAppearsInTreeAndDetails()
		{
			Browser b = site.SignIn();
			// a new release under its number offers the element slots of UploadTypes.xml
			Assert.Contains("name=\"slot_BINARIES\"", b.Get(Pane("viewUploadNew.aspx?RELEASE_STRING=3.1.4.1&CLASSIFICATION=SOFTWARE&Mode=Insert")));
			Assert.Contains("The release has been saved.", b.Post("txtReleaseString", "3.1.4.1", "txtTitle", "Pi release", "txtSubject", "", "txtSummary", "",
				"slot_BINARIES", "pi.zip", "btnConfirmInsert", "Apply"));

			string tree = b.Get(Pane("uploadsPane.aspx?Mode=Read"));
			Assert.Contains("3.1.4.1&nbsppermissions", tree);
			string details = Regex.Match(tree, "href=\"(viewSoftwareDetails.aspx\\?Mode=Read&amp;ID=[0-9]+)\"[^>]*>[^<]*3.1.4.1&nbspBINARIES").Groups[1].Value;
			string pane = b.Get(Pane(HttpUtility.HtmlDecode(details)));
			Assert.Contains("Pi release", pane);
			Assert.Contains("pi.zip", pane);
		}

		[Fact]
		public void ReleaseTitleIsEditedAndAnUploadedFileMadeVisible()
		{
			Release("3.2.7.1", "seen.zip");
			int file = (int)Scalar("INSERT INTO releases (release_string, classification, category, sub_category, status, file_name, file_path) VALUES ('3.2.7.1', 'Software', 'RELEASE.NOTES', 'pdf', 'succeeded', 'notes.pdf', 'software/3/2/7/1/') RETURNING id");
			Browser b = site.SignIn();
			b.Get(Pane("viewUploadNew.aspx?RELEASE_STRING=3.2.7.1&CLASSIFICATION=Software&Mode=Insert"));
			Assert.Contains("The release has been saved.", b.Post("txtReleaseString", "3.2.7.1", "txtTitle", "Edited title", "txtSubject", "", "txtSummary", "", "btnConfirmInsert", "Apply"));
			Assert.Contains("value=\"Edited title\"", b.Get(Pane("viewUploadNew.aspx?RELEASE_STRING=3.2.7.1&CLASSIFICATION=Software&Mode=Read")));

			b.Get(Pane("viewSoftwareDetails.aspx?Mode=Read&ID=" + file));
			b.Post("btnUpdate", "Modify");
			b.Post("ddlStatus", "visible", "btnConfirmUpdate", "Apply");
			Assert.Contains("3.2.7.1&nbspRELEASE.NOTES &nbsp;<font color=darkgreen>Visible</font>", b.Get(Pane("uploadsPane.aspx?Mode=Read")));
		}

		[Fact]
		public void PermissionsSetForASiteAreReadBack()
		{
			Scalar("INSERT INTO client (agent_id, client_name) VALUES (100, 'Permitted Ltd')");
			int siteId = (int)Scalar("INSERT INTO site (client_id, site_name) VALUES ((SELECT max(client_id) FROM client), 'Permitted Site') RETURNING site_id");
			Release("4.4.4.4", "perm.zip");
			object entry = Scalar("SELECT id FROM releases WHERE release_string = '4.4.4.4' AND category = 'PERMISSIONS'");

			Browser b = site.SignIn();
			b.Get(Pane("viewUploadDetails.aspx?Mode=Read&ID=" + entry));
			b.Post("btnUpdate", "Modify");
			b.Post("lstPermissions$allowed", siteId.ToString(), "btnConfirmUpdate", "Apply");

			string allowed = Regex.Match(b.Get(Pane("viewUploadDetails.aspx?Mode=Read&ID=" + entry)), "<select name=\"lstPermissions\\$allowed\".*?</select>", RegexOptions.Singleline).Value;
			Assert.Contains("<option value=\"" + siteId + "\">Permitted Site</option>", allowed);
		}

		[Fact]
		public void FileUnderRootDirDownloadsUnchangedAndIsLogged()
		{
			int id = Release("5.0.0.1", "payload.zip");
			byte[] file = new byte[5000];
			new Random(12).NextBytes(file);
			string dir = Path.Combine(site.StateDir, "downloads", "software", "5", "0", "0", "1");
			Directory.CreateDirectory(dir);
			File.WriteAllBytes(Path.Combine(dir, "payload.zip"), file);

			Browser b = site.SignIn();
			b.Get(Pane("viewSoftwareDetails.aspx?Mode=Read&ID=" + id));
			b.Post("btnDownload", "Download");
			Assert.EndsWith("/testdownload.aspx", b.Url);
			Assert.Equal(file, b.GetBytes(b.Url));

			b.Get(Pane("viewSoftwareDetails.aspx?Mode=Read&ID=" + id));
			string log = b.Post("btnDownloadLog", "Download log");
			Assert.Contains("viewDownloadLogs.aspx?ID=" + id, b.Url);
			Assert.Matches("<td>admin</td>.*<td>5.0.0.1</td><td>payload.zip</td>", log);
		}

		[Fact]
		public void UploadToolButtonRecordsLeaseAndSendsToTheTool()
		{
			Browser b = site.SignIn();
			b.Get(Pane("viewUploadNew.aspx?RELEASE_STRING=6.1.2.3&CLASSIFICATION=Software&Mode=Read"));
			using (HttpWebResponse res = PostNoRedirect(b, "btnUploadTool", "Upload tool"))
			{
				Assert.Equal(HttpStatusCode.Found, res.StatusCode);
				Assert.Equal(new CalsaVia.Common.DevelopmentLicense().UploadToolUrl, res.Headers["Location"]);
			}
			Assert.Equal("6.1.2.3 Software", Scalar("SELECT release_string || ' ' || classification FROM upload_lease WHERE person_id = 1"));
		}

		[Fact]
		public void UploadServiceAddsTheReleaseInformationOfALease()
		{
			Release("7.2.0.1", "first.zip");
			Browser b = site.SignIn();
			b.Get(Pane("viewUploadNew.aspx?RELEASE_STRING=7.2.0.1&CLASSIFICATION=Software&Mode=Read"));
			PostNoRedirect(b, "btnUploadTool", "Upload tool").Close();

			string handle = Regex.Match(Soap("SoftwareUpload.asmx", "Logon", "<username>admin</username><password>admin</password>"), "<LogonResult>([^<]+)</LogonResult>").Groups[1].Value;
			Assert.NotEqual("", handle);
			string elements = Soap("SoftwareUpload.asmx", "GetElementsToUpload", "<handle>" + handle + "</handle>");
			string slot = Regex.Match(elements, "<UploadElementDescriptor>((?:(?!<UploadElementDescriptor>).)*<category>RELEASE.NOTES</category>.*?)</UploadElementDescriptor>").Groups[1].Value;
			Assert.Contains("<releaseString>7.2.0.1</releaseString>", slot);
			Soap("SoftwareUpload.asmx", "NotifyUploadSuccess", "<handle>" + handle + "</handle><desc>"
				+ slot.Replace("<fileName />", "<fileName>notes.pdf</fileName>") + "</desc>");

			Assert.Matches("7.2.0.1&nbspRELEASE.NOTES &nbsp;<font color=red>Succeeded[^<]*</font> &nbsp;<font color=gray>notes.pdf", b.Get(Pane("uploadsPane.aspx?Mode=Read")));
			// an upload the database refuses (a category longer than its column) is reported to the tool
			Assert.Throws<WebException>(() => Soap("SoftwareUpload.asmx", "NotifyUploadSuccess", "<handle>" + handle + "</handle><desc>"
				+ slot.Replace("RELEASE.NOTES", new string('N', 60)).Replace("<fileName />", "<fileName>long.pdf</fileName>") + "</desc>"));
			// a tool that sends no handle gets no elements
			Assert.DoesNotContain("<UploadElementDescriptor>", Soap("SoftwareUpload.asmx", "GetElementsToUpload", ""));
			// the lease was taken: a second logon finds none
			Assert.DoesNotContain("<LogonResult>", Soap("SoftwareUpload.asmx", "Logon", "<username>admin</username><password>admin</password>"));
		}

		[Fact]
		public void KpiPostedWithItsTokenShowsInTheKpiTree()
		{
			Scalar("INSERT INTO client (agent_id, client_name) VALUES (100, 'Kpi Corp')");
			Scalar("INSERT INTO site (client_id, site_name) VALUES ((SELECT max(client_id) FROM client), 'Kpi Plant')");
			Browser b = site.SignIn();
			b.Get(Pane("viewKpiDetails.aspx?Mode=Insert&CLASSIFICATION=kpi&"));
			string kpiSite = Regex.Match(b.Page, "<option value=\"([0-9,]+)\">Kpi Corp / Kpi Plant").Groups[1].Value;
			Assert.Contains("The token has been saved.", b.Post("ddlSite", kpiSite, "txtToken", "token-77", "btnConfirmInsert", "Apply"));

			string posted = Soap("KpiUpload.asmx", "PostKpiAsString", "<kpiHandle>token-77</kpiHandle><fileName>week.csv</fileName><uuencodedFile>"
				+ Convert.ToBase64String(Encoding.ASCII.GetBytes("a,b\n1,2\n")) + "</uuencodedFile>");
			Assert.DoesNotContain("<PostKpiAsStringResult>", posted);
			string unknown = Soap("KpiUpload.asmx", "PostKpiAsString", "<kpiHandle>no-such-token</kpiHandle><fileName>week.csv</fileName><uuencodedFile>AAAA</uuencodedFile>");
			Assert.Contains("<PostKpiAsStringResult>This authentication token does not exist</PostKpiAsStringResult>", unknown);

			string tree = b.Get(Pane("uploadsPane.aspx?Mode=Read"));
			Assert.Contains("Kpi Corp,Kpi Plant", tree);
			Assert.Matches("viewKpiDetails.aspx\\?ID=[0-9]+&amp;Mode=Read[^>]*>[^<]*kpi posted at", tree);
		}

		[Fact]
		public void KpiPermissionsAreSetAndReadBack()
		{
			Scalar("INSERT INTO client (agent_id, client_name) VALUES (100, 'Kpi Watch')");
			int first = (int)Scalar("INSERT INTO site (client_id, site_name) VALUES ((SELECT max(client_id) FROM client), 'Kpi Watch Plant') RETURNING site_id");
			int second = (int)Scalar("INSERT INTO site (client_id, site_name) VALUES ((SELECT max(client_id) FROM client), 'Kpi Watch Annex') RETURNING site_id");
			int kpi = (int)Scalar("INSERT INTO key_performance_indicator (client_id, site_id, token, category, permissions) SELECT client_id, site_id, 'token-88', 'PERMISSIONS', site_id FROM site WHERE site_id = " + first + " RETURNING id");

			Browser b = site.SignIn();
			string node = "viewUploadDetails.aspx?Mode=Read&CLASSIFICATION=kpi&ID=" + kpi;
			Assert.Contains(HttpUtility.HtmlEncode(node), b.Get(Pane("uploadsPane.aspx?Mode=Read")));
			b.Get(Pane(node));
			b.Post("btnUpdate", "Modify");
			b.Post("lstPermissions$allowed", second.ToString(), "btnConfirmUpdate", "Apply");

			string allowed = Regex.Match(b.Get(Pane(node)), "<select name=\"lstPermissions\\$allowed\".*?</select>", RegexOptions.Singleline).Value;
			Assert.Contains("<option value=\"" + second + "\">Kpi Watch Annex</option>", allowed);
			Assert.DoesNotContain("Kpi Watch Plant", allowed);
		}

		[Fact]
		public void MakeHandleGivesAHandleForTheUser()
		{
			string handle = Regex.Match(Soap("SoftwareUpload.asmx", "MakeHandle", "<userName>admin</userName>"), "<MakeHandleResult>([^<]+)</MakeHandleResult>").Groups[1].Value;
			Assert.Equal("admin", HandleEncryptor.FromSerialize(handle).UserName);
		}

		[Fact]
		public void NodeIsDeletedAndRestored()
		{
			Release("8.1.1.1", "gone.zip");
			Browser b = site.SignIn();
			b.Get(Pane("deleteRestoreNode.aspx?&Mode=Delete&CLASSIFICATION=SOFTWARE"));
			Assert.Contains("The release has been deleted.", b.Post("txtNode", "8.1.1.1", "btnConfirmDelete", "Delete"));
			Assert.Contains("8.1.1.1&nbspBINARIES &nbsp;<font color=gray>Deleted</font>", b.Get(Pane("uploadsPane.aspx?Mode=Read")));

			b.Get(Pane("deleteRestoreNode.aspx?&Mode=Delete&CLASSIFICATION=SOFTWARE"));
			Assert.Contains("The release has been restored.", b.Post("txtNode", "8.1.1.1", "btnRestore", "Restore"));
			Assert.Contains("8.1.1.1&nbspBINARIES &nbsp;<font color=darkgreen>Visible</font>", b.Get(Pane("uploadsPane.aspx?Mode=Read")));
		}

		[Fact]
		public void WebDocumentIsGivenForItsOwnCredentialsOnly()
		{
			object id = Scalar("INSERT INTO releases (release_string, classification, category, title, status, aux_info_1, aux_info_2, aux_info_3) VALUES ('Guide', 'Web.Document', 'LINK', 'Guide', 'visible', 'reader', 'secret', 'http://docs.example/guide') RETURNING id");

			Assert.Equal("http://docs.example/guide", Scalar("SELECT \"AUX_INFO_3\" FROM sds_get_web_document('reader', 'secret', " + id + ")"));
			Assert.Null(Scalar("SELECT \"AUX_INFO_3\" FROM sds_get_web_document('reader', 'wrong', " + id + ")"));
		}
	}

	/// <summary>The rules the upload jobs rest on: release strings per classification, the handle's lease.</summary>
	public class UploadRulesTests
	{
		static UploadElementDescriptor Entry(string classification, string release, string title)
		{
			UploadElementDescriptor desc = new UploadElementDescriptor();
			desc.classification = classification;
			desc.releaseString = release;
			desc.title = title;
			return desc;
		}

		[Fact]
		public void NewReleaseStringMustBeWholeForItsClassification()
		{
			Assert.NotNull(galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(Entry("SOFTWARE", "1.2.3.4", "")));
			Assert.Throws<ArgumentException>(() => galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(Entry("SOFTWARE", "1.2", "")));
			Assert.NotNull(galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(Entry("DOCUMENTATION", "1.2", "")));
			Assert.Throws<ArgumentException>(() => galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(Entry("DOCUMENTATION", "1.2.3.4", "")));
			// tools are keyed by their title
			Assert.NotNull(galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(Entry("TOOLS", "", "Installer")));
			Assert.Throws<ArgumentException>(() => galraria.rma.LordaLiaUK.ReleaseSpecifier.Create(Entry("TOOLS", "1.2.3.4", "*Installer")));
		}

		[Fact]
		public void HandleExpiresOnlyWhenItsLeaseHasRunOut()
		{
			LoggedInDetails user = new LoggedInDetails(1, 1, 1, "alice", "", "SYSADM", true);

			Assert.False(new HandleEncryptor(user, DateTime.Now.AddHours(12)).HasLeaseExpired);
			Assert.False(new HandleEncryptor(user).HasLeaseExpired);
			Assert.True(new HandleEncryptor(user, DateTime.Now.AddMinutes(-5)).HasLeaseExpired);
		}
	}
}
