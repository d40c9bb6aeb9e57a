using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using CalsaVia.Common;
using CalsaVia.Interfaces;
using Npgsql;
using solsania.components;
using solsania.components.EmailSubsystem;
using Xunit;

namespace Tests
{
	/// <summary>
	/// An SMTP sink (python3-aiosmtpd, into a Maildir) and a POP3 server (dovecot-pop3d, one mailbox
	/// support/secret in a Maildir), each in a folder of its own. System.Web.Mail sends to port 25 of
	/// the smtpserver host, so the sink listens on port 25 of a loopback address of its own.
	/// </summary>
	public class MailServers : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "mailtests-" + Guid.NewGuid().ToString("N"));
		public readonly string SmtpHost;
		public readonly int Pop3Port;
		readonly Process smtp, pop3;

		public MailServers()
		{
			Random random = new Random();
			for (int i = 0; SmtpHost == null || !Free(SmtpHost, 25); i++)
			{
				if (i == 50)
					throw new Exception("port 25 is taken on every loopback address tried");
				SmtpHost = "127.0.0." + random.Next(2, 250);
			}
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			Pop3Port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();

			Directory.CreateDirectory(Dir);
			foreach (string d in new[] { "new", "cur", "tmp" })
				Directory.CreateDirectory(Path.Combine(Dir, "pop3", "Maildir", d));
			File.WriteAllText(Path.Combine(Dir, "dovecot.conf"), "first_valid_uid = 1\nprotocols = pop3\nlisten = 127.0.0.1\n"
				+ "base_dir = " + Dir + "/run\nstate_dir = " + Dir + "/run\nlog_path = " + Dir + "/dovecot.log\n"
				+ "ssl = no\ndisable_plaintext_auth = no\npop3_uidl_format = %08Xu%08Xv\n"
				+ "passdb {\n driver = static\n args = password=secret\n}\n"
				+ "userdb {\n driver = static\n args = uid=dovecot gid=dovecot home=" + Dir + "/pop3 mail=maildir:" + Dir + "/pop3/Maildir\n}\n"
				+ "service pop3-login {\n inet_listener pop3 {\n  port = " + Pop3Port + "\n }\n}\n");
			Process.Start("chown", "-R dovecot:dovecot " + Dir + "/pop3").WaitForExit();
			smtp = Start("aiosmtpd", "-n -l " + SmtpHost + ":25 -c aiosmtpd.handlers.Mailbox " + Dir + "/sent");
			pop3 = Start("/usr/sbin/dovecot", "-F -c " + Dir + "/dovecot.conf");
			for (int i = 0; i < 100 && (Free(SmtpHost, 25) || Free("127.0.0.1", Pop3Port)); i++)
				Thread.Sleep(100);
		}

		/// <summary>The instance's settings that point at these servers</summary>
		public string Settings
		{
			get
			{
				return "<add key=\"smtpserver\" value=\"" + SmtpHost + "\"/>"
					+ "<add key=\"SiteDomainName\" value=\"http://localhost\"/>"
					+ "<add key=\"pop3server\" value=\"127.0.0.1\"/>"
					+ "<add key=\"pop3port\" value=\"" + Pop3Port + "\"/>"
					+ "<add key=\"pop3username\" value=\"support\"/>"
					+ "<add key=\"pop3password\" value=\"secret\"/>";
			}
		}

		/// <summary>Puts a message into the POP3 mailbox</summary>
		public void Deliver(string from, string subject, string text)
		{
			string name = Guid.NewGuid().ToString("N");
			string tmp = Path.Combine(Dir, "pop3", "Maildir", "tmp", name);
			File.WriteAllText(tmp, "From: " + from + "\r\nTo: support@localhost\r\nSubject: " + subject
				+ "\r\nMessage-ID: <" + name + "@example.org>\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\n" + text + "\r\n");
			File.Move(tmp, Path.Combine(Dir, "pop3", "Maildir", "new", name));
		}

		/// <summary>Messages still in the POP3 mailbox</summary>
		public int InMailbox
		{
			get { return new[] { "new", "cur" }.Sum(d => Directory.GetFiles(Path.Combine(Dir, "pop3", "Maildir", d)).Length); }
		}

		/// <summary>Waits for the mail to this address whose text holds the words, as the SMTP sink received it.</summary>
		public string Sent(string to, string words, int seconds = 20)
		{
			for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(500))
			{
				string folder = Path.Combine(Dir, "sent", "new");
				if (!Directory.Exists(folder))
					continue;
				foreach (string f in Directory.GetFiles(folder))
				{
					string mail = File.ReadAllText(f);
					if (mail.Contains("X-RcptTo: " + to) && mail.Contains(words))
						return mail;
				}
			}
			return "";
		}

		public void Dispose()
		{
			foreach (Process p in new[] { smtp, pop3 })
				if (p != null && !p.HasExited)
				{
					p.Kill();
					p.WaitForExit();
				}
			if (Directory.Exists(Dir))
				Directory.Delete(Dir, true);
		}

		static Process Start(string file, string args)
		{
			return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
		}

		static bool Free(string host, int port)
		{
			try
			{
				TcpListener l = new TcpListener(IPAddress.Parse(host), port);
				l.Start();
				l.Stop();
				return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}
	}

	/// <summary>The site with the mail servers, the notification scheduler on (jeopardy polled at every
	/// one-minute run) and inbound mail switched on.</summary>
	public class MailSiteFixture : SiteFixture, IDisposable
	{
		static MailServers starting;
		public readonly MailServers Mail;

		public MailSiteFixture() : base(false, Servers().Settings
			+ "<add key=\"enableNotificationSubsystem\" value=\"TRUE\"/>"
			+ "<add key=\"intervalEmailNotifications\" value=\"1\"/>"
			+ "<add key=\"ContractNotifications\" value=\"TRUE\"/>"
			+ "<add key=\"JeopardyInterval\" value=\"0\"/>"
			+ "<add key=\"StandardEmailNotifications\" value=\"TRUE\"/>"
			+ "<add key=\"enableEmailSubsystem\" value=\"TRUE\"/>")
		{
			Mail = starting;
		}

		static MailServers Servers()
		{
			return starting = new MailServers();
		}

		public new void Dispose()
		{
			base.Dispose();
			Mail.Dispose();
		}
	}

	/// <summary>
	/// The mail jobs: the notification scheduler and the sign-up pages over HTTP; inbound mail, the
	/// password reminder and self-registration, which no page calls, in an application of their own
	/// (its own web.config) against the instance's database.
	/// </summary>
	public class MailTests : IClassFixture<MailSiteFixture>
	{
		readonly MailSiteFixture site;

		public MailTests(MailSiteFixture site)
		{
			this.site = site;
		}

		/// <summary>An ASP.NET application of its own, started as Global starts the site.</summary>
		public class App : TestApplication
		{
			public App()
			{
				new LanguageLoader();
				new StandardEmailLoader();
			}

			/// <summary>Starts the inbound mail thread as Global would with the licence; returns whether the licence has EMAILSYS.</summary>
			public bool StartInboundMail()
			{
				bool licensed = CalsaViaDatabase.InboundEmailEnabled;
				new EmailSingleton();
				return licensed;
			}

			public string Reminder(string user)
			{
				Request();
				try
				{
					return LoggedInDetails.PasswordReminder(100, user).ToString();
				}
				catch (Exception e)
				{
					return e.Message;
				}
			}

			/// <summary>Registers a person of agent 100 and mails the verification; returns the new person id.</summary>
			public int Register(string user, string password, string first, string last, string email)
			{
				LoggedInDetails login = new LoggedInDetails { AgentId = 100 };
				using (UserDatabase db = new UserDatabase())
				{
					db.OpenDatabase();
					IStoredProcedureBuilder b = db.NewRegistration(login, user, password, first, last);
					IDataParameter id = b.AddOUTParameter("NEW_PERSON_ID", DbType.Int32);
					db.ExecuteStoredProcedure(b);
					StandardEmailLoader.SendNewUserVerification(100, (int)id.Value, first + " " + last, email, user, password);
					return (int)id.Value;
				}
			}

			/// <summary>Confirms the person and mails the confirmation.</summary>
			public int Confirm(int person, string name, string email, string user, string password)
			{
				LoggedInDetails login = new LoggedInDetails { AgentId = 100 };
				using (UserDatabase db = new UserDatabase())
				{
					db.OpenDatabase();
					int rc = db.ExecuteStoredProcedure(db.ConfirmPerson(login, person));
					StandardEmailLoader.SendNewUserConfirmation(100, name, email, user, password);
					return rc;
				}
			}

			/// <summary>The person id the password reminder finds for the username (0: none or disabled)</summary>
			public int PersonId(string user)
			{
				using (UserDatabase db = new UserDatabase())
				{
					db.OpenDatabase();
					return db.GetPersonId(user);
				}
			}

			/// <summary>A request with a session, as the page that calls these jobs has</summary>
			static void Request()
			{
				HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
				SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
					new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			}

			public string SignIn(int agent, string user, string password)
			{
				Request();
				// the sign-in page's first licence check loads the licence keys; without the MULTIAG
				// feature it names agent 100, so the new agent is named here
				Agent.EstablishAgentId();
				try
				{
					LoggedInDetails.AttemptLogin(agent, user, password, "127.0.0.1");
					return LoggedInDetails.CurrentLogin.AccessLevel + " agent=" + LoggedInDetails.CurrentLogin.AgentId;
				}
				catch (Exception e)
				{
					return e.Message;
				}
			}
		}

		T Run<T>(Func<App, T> job)
		{
			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../galraria.rma/site/solsania.xml");
			return TestApplication.Run(site.ConnectionString, "<add key=\"ConfigPath\" value=\"" + Path.GetFullPath(config) + "\"/>"
				+ site.Mail.Settings, job);
		}

		object Query(string sql, params object[] args)
		{
			using (NpgsqlConnection c = new NpgsqlConnection(site.ConnectionString))
			using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
			{
				c.Open();
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("p" + i, args[i]);
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>A person of agent 100's support desk; returns the person id</summary>
		int Person(string user, string email)
		{
			return (int)Query("INSERT INTO person (client_id, site_id, username, password, forenames, last_name, e_mail_address, "
				+ "access_level_domain_code, profile_domain_code, person_type_domain_code) "
				+ "VALUES (1, 1, @p0, 'pw-' || @p0, initcap(@p0), 'Tester', @p1, 'SUPP', 'ALL', 'SUPP') RETURNING person_id", user, email);
		}

		int Ticket(int owner, string summary, string unit, int notifyA, int notifyB, int targetMinutes, int ageMinutes)
		{
			return (int)Query("INSERT INTO ttcall (agent_id, client_id, site_id, raised_by_person_id, assigned_to, call_status, "
				+ "call_priority, short_description, notify_unit, notify_a, notify_b, res_target, creationts) "
				+ "VALUES (100, 1, 1, 1, @p0, 'OPEN', '20', @p1, @p2, @p3, @p4, @p5, now() - @p6 * interval '1 minute') RETURNING call_id",
				owner, summary, unit, notifyA, notifyB, targetMinutes, ageMinutes);
		}

		/// <summary>Posts the sign-up form to the page; returns the redirect's Location</summary>
		string SignUp(string page, params string[] fields)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(site.TabPage), "/helpdesk/" + page));
			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";
			req.AllowAutoRedirect = false;
			byte[] body = Encoding.UTF8.GetBytes(string.Join("&", Enumerable.Range(0, fields.Length / 2)
				.Select(i => HttpUtility.UrlEncode(fields[2 * i]) + "=" + HttpUtility.UrlEncode(fields[2 * i + 1]))));
			using (Stream s = req.GetRequestStream())
				s.Write(body, 0, body.Length);
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
				return res.Headers["Location"];
		}

		static string[] Form(string user, params string[] more)
		{
			return new[] { "ReturnAddress", "http://shop.example/welcome?from=signup", "ReturnErrorAddress", "http://shop.example/sorry?from=signup",
				"Name", Capital(user) + " Applicant", "Company Name", Capital(user) + " Ltd", "Email", user + "@shop.example", "Phone", "01234 567890",
				"Address", "1 High Street", "Post Code", "AB1 2CD", "UserName", user, "PassWord", "pw-" + user }.Concat(more).ToArray();
		}

		static string Capital(string s)
		{
			return char.ToUpper(s[0]) + s.Substring(1);
		}

		[Fact]
		public void SchedulerMailsJeopardyWarningAndRecordsAutoMessage()
		{
			int owner = Person("olive", "olive@example.org");
			// 90 of 60 minutes gone: past the 80 per cent of NOTIFY_B
			int ticket = Ticket(owner, "Server room too warm", "PERCENT", 50, 80, 60, 90);
			string mail = site.Mail.Sent("olive@example.org", "Ticket " + ticket + " in jeopardy", 150);
			Assert.Contains("Dear Olive Tester, ticket " + ticket + " (Server room too warm, state OPEN, severity 20) of Support Organisation Support Desk: "
				+ "This ticket is about to miss or has missed its resolution target.", mail);
			Assert.Equal(1L, Query("SELECT count(*) FROM support_call_notes WHERE call_id = @p0 AND note_reference = 'JB'", ticket));
		}

		[Fact]
		public void InboundMailBecomesTicketAndNoteAndIsAnswered()
		{
			Person("walter", "walter@example.org");
			int ticket = Ticket(1, "Walter's old problem", "DAYS", 0, 0, 0, 10);
			site.Mail.Deliver("Walter <walter@example.org>", "Scanner jammed", "The scanner on floor 2 is jammed.");
			site.Mail.Deliver("walter@example.org", "Re: TT#" + ticket + " still broken", "It happened again.");
			// Global did not start it: no key here gives the EMAILSYS licence feature
			Assert.Contains("Inbound Email subsystem not Started, no licence detected.",
				File.ReadAllText(Directory.GetFiles(Path.Combine(site.StateDir, "logs", "Razordesk General"))[0]));
			Assert.False(Run(app =>
			{
				bool licensed = app.StartInboundMail();
				for (int i = 0; i < 200 && site.Mail.InMailbox > 0; i++)
					Thread.Sleep(100);
				return licensed;
			}));
			Assert.Equal(0, site.Mail.InMailbox);
			int created = (int)Query("SELECT call_id FROM ttcall WHERE short_description = 'Scanner jammed' AND email_from = 'walter@example.org'");
			Assert.Equal("The scanner on floor 2 is jammed.", Query("SELECT full_description FROM ttcall WHERE call_id = @p0", created));
			Assert.Equal("It happened again.\n\nReceived from walter@example.org",
				Query("SELECT note_text FROM support_call_notes WHERE call_id = @p0 AND email_subject = @p1", ticket, "Re: TT#" + ticket + " still broken"));
			Assert.Contains("was logged as ticket " + created, site.Mail.Sent("walter@example.org", "Subject: Ticket " + created + ": Scanner jammed"));
			Assert.Contains("was logged as ticket " + ticket, site.Mail.Sent("walter@example.org", "Subject: Ticket " + ticket + ": Re: TT#"));
		}

		[Fact]
		public void InboundMailFromUnknownSenderIsRefused()
		{
			site.Mail.Deliver("stranger@example.net", "Let me in", "Who are you?");
			Run(app =>
			{
				app.StartInboundMail();
				for (int i = 0; i < 200 && site.Mail.InMailbox > 0; i++)
					Thread.Sleep(100);
				return 0;
			});
			Assert.Contains("could not be logged as a ticket", site.Mail.Sent("stranger@example.net", "Subject: Not logged: Let me in"));
			Assert.Equal(0L, Query("SELECT count(*) FROM ttcall WHERE short_description = 'Let me in'"));
		}

		[Fact]
		public void PasswordReminderMailsPassword()
		{
			Person("rita", "rita@example.org");
			Assert.Equal("True", Run(app => app.Reminder("RITA")));
			Assert.Contains("Dear Rita Tester, your password is pw-rita", site.Mail.Sent("rita@example.org", "Subject: Your password"));
		}

		[Fact]
		public void PasswordReminderRefusesUnknownUser()
		{
			Assert.Equal("The Username provided was not found or has been disabled", Run(app => app.Reminder("nobody")));
		}

		[Fact]
		public void RegistrationCreatesPersonEnabledOnlyWhenConfirmed()
		{
			string result = Run(app =>
			{
				int id = app.Register("dora", "pw-dora", "Dora", "Newcomer", "dora@example.org");
				int before = app.PersonId("dora");
				int rc = app.Confirm(id, "Dora Newcomer", "dora@example.org", "dora", "pw-dora");
				return id + " " + before + " " + rc + " " + app.PersonId("dora");
			});
			string person = result.Split(' ')[0];
			Assert.Equal(person + " 0 0 " + person, result);
			Assert.Contains("please confirm registration " + person + " for user name dora", site.Mail.Sent("dora@example.org", "Subject: Please confirm your registration"));
			Assert.Contains("Dear Dora Newcomer, your user name is dora and your password pw-dora", site.Mail.Sent("dora@example.org", "Subject: Welcome to"));
		}

		[Fact]
		public void NewAccountCreatesAgentWhoseAdministratorSignsIn()
		{
			string location = SignUp("NewAccount.aspx", Form("frank"));
			string agent = Query("SELECT max(agent_id) FROM agent WHERE agent_name = 'Frank Ltd'").ToString();
			Assert.Equal("http://shop.example/welcome?from=signup&AgentId=" + agent + "&Name=Frank Applicant&Email=frank@shop.example", location);
			Assert.Equal("SYSADM agent=" + agent, Run(app => app.SignIn(int.Parse(agent), "frank", "pw-frank")));
			Assert.Contains("Dear Frank Applicant, your account is ready. User name frank, password pw-frank", site.Mail.Sent("frank@shop.example", "Subject: Your helpdesk account"));
		}

		[Fact]
		public void NewAccount2CreatesAgentAndMailsTheOption()
		{
			string location = SignUp("NewAccount2.aspx", Form("gina", "Option", "Gold", "ReferrerPath", "advert"));
			string agent = Query("SELECT max(agent_id) FROM agent WHERE agent_name = 'Gina Ltd'").ToString();
			Assert.Equal("http://shop.example/welcome?from=signup&AgentId=" + agent + "&Name=Gina Applicant&Email=gina@shop.example&Option=Gold", location);
			Assert.Equal("advert,Gold,-,-", Query("SELECT referrer_path FROM agent WHERE agent_id = @p0", int.Parse(agent)));
			string mail = site.Mail.Sent("gina@shop.example", "User name gina, password pw-gina");
			Assert.Contains("your account is ready (You selected Option Gold", mail);
			// no EmailIntegration posted
			Assert.DoesNotContain("inbound email integration", mail);
			// the vendor's copy names the user but not the password
			string copy = site.Mail.Sent("info@vendor.example", "User name gina");
			Assert.Contains("your account is ready", copy);
			Assert.DoesNotContain("pw-gina", copy);
		}

		[Fact]
		public void SignUpWithMissingFieldGoesToErrorAddress()
		{
			string[] form = Form("hugo");
			form = form.Where((f, i) => !(form[i - i % 2] == "Phone")).ToArray();
			Assert.Equal("http://shop.example/sorry?from=signup&Error=", SignUp("NewAccount.aspx", form));
			Assert.Equal(0L, Query("SELECT count(*) FROM agent WHERE agent_name = 'Hugo Ltd'"));
			Assert.Contains("No Phone field has been provided",
				File.ReadAllText(Directory.GetFiles(Path.Combine(site.StateDir, "logs", "Registration"))[0]));
		}
	}
}
