using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.Win32;
using Xunit;

// the tests share the process: a fake request or a site start must not overlap another test
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>The site as start.sh runs it, on free ports with its own state folder and database.</summary>
	public class SiteFixture : IDisposable
	{
		public readonly string TabPage;
		readonly string repo, state;
		readonly int pgPort = FreePort();

		public SiteFixture() : this(false, "")
		{
		}

		/// <param name="trial">start the trial in the instance's own registry (start.sh never does)</param>
		/// <param name="settings">more &lt;add key="..." value="..."/&gt; settings of the instance</param>
		protected SiteFixture(bool trial, string settings)
		{
			repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "start.sh")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			state = Path.Combine(Path.GetTempPath(), "helpdesk-tests-" + Guid.NewGuid().ToString("N"));
			int http = FreePort();
			try
			{
				Directory.CreateDirectory(state);
				File.WriteAllText(Path.Combine(state, "settings.config"), settings);
				if (trial)
					StartTrial(Path.Combine(state, "registry"));
				// the test project's build has built the site's parts
				Run("", "NO_BUILD=1", "HTTP_PORT=" + http, "FCGI_PORT=" + FreePort(), "PG_PORT=" + pgPort);
			}
			catch
			{
				Dispose();
				throw;
			}
			TabPage = "http://127.0.0.1:" + http + "/helpdesk/rma_htm/skins/Skin_A/tabpane.aspx";
		}

		public void Dispose()
		{
			Run("stop");
			if (Directory.Exists(state))
				Directory.Delete(state, true);
		}

		/// <summary>The Npgsql connection string of the instance's database</summary>
		public string ConnectionString
		{
			get { return "Host=127.0.0.1;Port=" + pgPort + ";Database=helpdesk;Username=postgres"; }
		}

		/// <summary>Runs a psql command on the instance's database</summary>
		public void Sql(string command)
		{
			Exec("psql", "-h 127.0.0.1 -p " + pgPort + " -U postgres -d helpdesk -v ON_ERROR_STOP=1 -c \"" + command + "\"");
		}

		/// <summary>The database's connections, other than the one asking</summary>
		public long Connections()
		{
			using (Npgsql.NpgsqlConnection c = new Npgsql.NpgsqlConnection(ConnectionString))
			using (Npgsql.NpgsqlCommand cmd = new Npgsql.NpgsqlCommand("SELECT count(*) FROM pg_stat_activity WHERE datname = 'helpdesk' AND pid <> pg_backend_pid()", c))
			{
				c.Open();
				return (long)cmd.ExecuteScalar();
			}
		}

		/// <summary>A new browser signed in on the tab page (the administrator unless named)</summary>
		internal Browser SignIn(string user = "admin", string password = "admin")
		{
			Browser b = new Browser();
			b.Get(TabPage);
			b.Post("txtUserName", user, "txtPassword", password, "btnLogin", "Sign in");
			return b;
		}

		/// <summary>A page of the instance by its path under rma_htm/</summary>
		public string Url(string path)
		{
			return new Uri(new Uri(TabPage), "../../" + path).ToString();
		}

		/// <summary>The instance's state folder (logs, attachments, uploads)</summary>
		public string StateDir
		{
			get { return state; }
		}

		/// <summary>Writes yesterday as the trial's install date into a registry folder, under the key the licence plugin reads.</summary>
		static void StartTrial(string registry)
		{
			string saved = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
			AppDomain domain = AppDomain.CreateDomain("registry", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			try
			{
				domain.DoCallBack(WriteInstallDate);
			}
			finally
			{
				AppDomain.Unload(domain);
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", saved);
			}
		}

		public static void WriteInstallDate()
		{
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(RegistryKeyName))
			{
				key.SetValue("InstDt", DateTime.Now.AddDays(-1).Ticks.ToString());
				key.Flush();
			}
		}

		/// <summary>The registry key of calsavia.generic's RegistryStore</summary>
		public static string RegistryKeyName
		{
			get { return (string)typeof(calsavia.generic.RegistryStore).GetField("REGISTRY_PATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
		}

		void Run(string arg, params string[] env)
		{
			Exec("env", "STATE_DIR=" + state + " " + string.Join(" ", env) + " " + Path.Combine(repo, "start.sh") + " " + arg);
		}

		static void Exec(string file, string args)
		{
			ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process p = Process.Start(psi))
			{
				p.StandardOutput.ReadToEndAsync();
				string err = p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new Exception(file + " " + args + " failed: " + err);
			}
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}

	/// <summary>The site with the trial running in the instance's own registry.</summary>
	public class TrialSiteFixture : SiteFixture
	{
		public TrialSiteFixture() : base(true, "")
		{
		}
	}

	/// <summary>A browser: keeps the cookies and the last page's form state for postbacks.</summary>
	class Browser
	{
		readonly CookieContainer cookies = new CookieContainer();
		public CookieContainer Cookies { get { return cookies; } }
		public string Page = "";
		public string Url;

		public string Get(string url)
		{
			return Send(url, null);
		}

		public string Post(params string[] fields)
		{
			StringBuilder body = new StringBuilder();
			foreach (string hidden in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
				body.Append(hidden).Append('=').Append(HttpUtility.UrlEncode(HttpUtility.HtmlDecode(
					Regex.Match(Page, "id=\"" + hidden + "\" value=\"([^\"]*)\"").Groups[1].Value))).Append('&');
			for (int i = 0; i < fields.Length; i += 2)
				body.Append(HttpUtility.UrlEncode(fields[i])).Append('=').Append(HttpUtility.UrlEncode(fields[i + 1])).Append('&');
			return Send(Url, body.ToString());
		}

		/// <summary>Posts the last page's form state, the fields and one file as multipart/form-data.</summary>
		public string PostFile(string fileField, string fileName, byte[] file, params string[] fields)
		{
			string boundary = "----" + Guid.NewGuid().ToString("N");
			MemoryStream body = new MemoryStream();
			Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
			foreach (string hidden in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
				write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + hidden + "\"\r\n\r\n"
					+ HttpUtility.HtmlDecode(Regex.Match(Page, "id=\"" + hidden + "\" value=\"([^\"]*)\"").Groups[1].Value) + "\r\n");
			for (int i = 0; i < fields.Length; i += 2)
				write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i] + "\"\r\n\r\n" + fields[i + 1] + "\r\n");
			write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName
				+ "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			body.Write(file, 0, file.Length);
			write("\r\n--" + boundary + "--\r\n");
			return Page = Encoding.UTF8.GetString(Send(Url, body.ToArray(), "multipart/form-data; boundary=" + boundary));
		}

		/// <summary>Gets a response's bytes (a download, an image) without touching the last page.</summary>
		public byte[] GetBytes(string url)
		{
			string page = Page, last = Url;
			byte[] data = Send(url, null, null);
			Page = page;
			Url = last;
			return data;
		}

		string Send(string url, string body)
		{
			byte[] data = Send(url, body == null ? null : Encoding.UTF8.GetBytes(body), "application/x-www-form-urlencoded");
			return Page = Encoding.UTF8.GetString(data);
		}

		byte[] Send(string url, byte[] body, string contentType)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.CookieContainer = cookies;
			if (body != null)
			{
				req.Method = "POST";
				req.ContentType = contentType;
				using (Stream s = req.GetRequestStream())
					s.Write(body, 0, body.Length);
			}
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
			using (MemoryStream m = new MemoryStream())
			{
				res.GetResponseStream().CopyTo(m);
				Url = res.ResponseUri.ToString();
				return m.ToArray();
			}
		}
	}

	public class SiteTests : IClassFixture<SiteFixture>
	{
		const string AdminUser = "admin", AdminPassword = "admin";
		readonly SiteFixture site;

		public SiteTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void TabPageShowsSignInForm()
		{
			string page = new Browser().Get(site.TabPage);
			Assert.Contains("name=\"txtUserName\"", page);
			Assert.Contains("name=\"txtPassword\"", page);
		}

		[Fact]
		public void AdministratorSeesTheTabsOfSysadm()
		{
			string page = site.SignIn(AdminUser, AdminPassword).Page;
			Assert.DoesNotContain("name=\"txtPassword\"", page);
			foreach (string tab in new[] { "Welcome", "Tickets", "RMA", "Orders", "Shipments", "Uploads", "Reports", "Configuration" })
				Assert.Contains("name=\"tab_sel\" value=\"" + tab + "\"", page);
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			string page = site.SignIn(AdminUser, "wrong").Page;
			Assert.Contains("Unable to find the username or password", page);
			Assert.Contains("name=\"txtPassword\"", page);
			// a refused sign-in gives its connection back
			long connections = site.Connections();
			for (int i = 0; i < 3; i++)
				site.SignIn(AdminUser, "wrong");
			Assert.Equal(connections, site.Connections());
		}

		[Fact]
		public void WelcomePaneListsNotice()
		{
			site.Sql("INSERT INTO sticky_notes (agent_id, type, message, date_time_expires) VALUES (100, 'BCAST', 'Notice from the site test', now() + interval '1 day')");
			Browser b = site.SignIn(AdminUser, AdminPassword);
			string pane = Regex.Match(b.Page, "<iframe name=\"detailFrame\"[^>]* src=\"([^\"]*)\"").Groups[1].Value;
			// with the trial run out the code links to http://localhost/helpdesk (port 80): keep the path on this instance's port
			string path = new Uri(new Uri(site.TabPage), HttpUtility.HtmlDecode(pane)).PathAndQuery;
			Assert.Contains("Notice from the site test", b.Get(new Uri(new Uri(site.TabPage), path).ToString()));
		}

		[Fact]
		public void RememberedSignInKeepsNoPasswordInItsCookieAndSignsInAgain()
		{
			Browser b = new Browser();
			b.Get(site.TabPage);
			b.Post("txtUserName", AdminUser, "txtPassword", AdminPassword, "chkRemember", "on", "btnLogin", "Sign in");
			Cookie prefs = b.Cookies.GetCookies(new Uri(site.TabPage))["RazorPrefs"];
			Assert.Contains("LoginPrefs=IMMEDIATELY", prefs.Value);
			Assert.DoesNotContain("PassWord=" + AdminPassword, prefs.Value);
			// a new session that has only the cookie is signed in at once
			Browser again = new Browser();
			again.Cookies.Add(prefs);
			Assert.DoesNotContain("name=\"txtPassword\"", again.Get(site.TabPage));
			again.Post("btnLogout", "Sign out");
			b.Post("btnLogout", "Sign out");
		}

		[Fact]
		public void SignOutReturnsToSignInForm()
		{
			Browser b = site.SignIn(AdminUser, AdminPassword);
			Assert.Contains("name=\"txtPassword\"", b.Post("btnLogout", "Sign out"));
		}

		[Fact]
		public void UserRefusedForWantOfLoginsOpensNoPaneAndSignsInOnceOneIsFree()
		{
			site.Sql("INSERT INTO person (client_id, site_id, username, password, forenames, last_name, access_level_domain_code, profile_domain_code, person_type_domain_code) "
				+ "VALUES (1, 1, 'vic', 'pw-vic', 'Vic', 'Tester', 'SUPP', 'ALL', 'SUPP')");
			string welcome = site.Url("panes/welcome/welcomePane.aspx?Mode=Read"), ended = "Your session has ended";
			// without a trial the only login is the one kept for the administrator, taken by the pane
			Browser admin = site.SignIn(AdminUser, AdminPassword);
			admin.GetBytes(welcome);
			Browser b = site.SignIn("vic", "pw-vic");
			Assert.Contains("not enough logins available", b.Page);
			Assert.Contains(ended, Encoding.UTF8.GetString(b.GetBytes(welcome)));
			admin.Post("btnLogout", "Sign out");
			Assert.Contains("Welcome Vic Tester (vic)", b.Post("txtUserName", "vic", "txtPassword", "pw-vic", "btnLogin", "Sign in"));
			Assert.DoesNotContain(ended, Encoding.UTF8.GetString(b.GetBytes(welcome)));
			b.Post("btnLogout", "Sign out");
		}
	}
}
