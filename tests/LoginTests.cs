using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Microsoft.Win32;
using CalsaVia.Common;
using solsania.components;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Sign-in and the trial figures of the default licence plugin (calsavia.generic) against the
	/// PostgreSQL database of a test instance that start.sh runs.
	/// </summary>
	public class LoginTests : IClassFixture<SiteFixture>
	{
		readonly string connection;

		public LoginTests(SiteFixture site)
		{
			connection = site.ConnectionString;
		}

		/// <summary>An ASP.NET application of its own: its own web.config, licence state and registry folder.</summary>
		public class Site : TestApplication
		{
			/// <summary>Signs in to agent 100 as the sign-in page does, inside a request with a session.</summary>
			public string SignIn(string user, string password)
			{
				HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", TextWriter.Null));
				SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
					new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
				try
				{
					LoggedInDetails.AttemptLogin(Agent.EstablishAgentId(), user, password, "127.0.0.1");
					return LoggedInDetails.CurrentLogin.AccessLevel + " restricted=" + LoggedInDetails.CurrentLogin.Restricted;
				}
				catch (Exception e)
				{
					return e.Message;
				}
			}

			/// <summary>The trial figures, with the given install date (ticks, 0 = none) in this application's registry.</summary>
			public string TrialFigures(long installed)
			{
				if (installed > 0)
					Registry.ClassesRoot.CreateSubKey(SiteFixture.RegistryKeyName).SetValue("InstDt", installed.ToString());
				// a request's first licence check loads the keys from the database
				Agent.EstablishAgentId();
				return "trial=" + CalsaViaDatabase.TrialLicense + " valid=" + CalsaViaDatabase.TrialValid
					+ " max=" + CalsaViaDatabase.MaxLogins + " reserve=" + CalsaViaDatabase.ReserveLogins;
			}
		}

		string Run(Func<Site, string> job)
		{
			return TestApplication.Run(connection, "", job);
		}

		[Fact]
		public void AdministratorSignsInWithoutLicence()
		{
			// no keys and no running trial leave no logins: the administrator still gets a restricted session
			Assert.Equal("SYSADM restricted=True", Run(s => s.SignIn("admin", "admin")));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			Assert.Equal("Unable to find the username or password", Run(s => s.SignIn("admin", "wrong")));
		}

		[Fact]
		public void TrialWithoutInstallDateHasExpired()
		{
			Assert.Equal("trial=True valid=False max=0 reserve=0", Run(s => s.TrialFigures(0)));
		}

		[Fact]
		public void TrialInstalledYesterdayGivesReserveLogins()
		{
			Assert.Equal("trial=True valid=True max=0 reserve=2", Run(s => s.TrialFigures(DateTime.Now.AddDays(-1).Ticks)));
		}
	}

	/// <summary>An ASP.NET application of its own in the test process: its own web.config, licence state and registry folder.</summary>
	public abstract class TestApplication : MarshalByRefObject
	{
		public AppDomain Domain { get { return AppDomain.CurrentDomain; } }

		/// <summary>Runs a job in a new application of type A on the database, with more settings in its web.config</summary>
		public static R Run<A, R>(string connection, string settings, Func<A, R> job) where A : TestApplication
		{
			string dir = Path.Combine(Path.GetTempPath(), "testapp-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			Process.Start("ln", "-s " + AppDomain.CurrentDomain.BaseDirectory + " " + Path.Combine(dir, "bin")).WaitForExit();
			File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration><appSettings>"
				+ "<add key=\"DATABASE_TYPE\" value=\"PostgreSQL\"/>"
				+ "<add key=\"DATABASE_CXN_STRING\" value=\"" + SecurityElement.Escape(connection) + "\"/>"
				+ "<add key=\"EventLogPath\" value=\"" + dir + "/\"/>"
				+ settings
				+ "</appSettings></configuration>");
			string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
			// the application's registry (HKEY_CLASSES_ROOT too) lives in this run's folder
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
			A app = (A)ApplicationHost.CreateApplicationHost(typeof(A), "/helpdesk", dir);
			try
			{
				return job(app);
			}
			finally
			{
				AppDomain.Unload(app.Domain);
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
				Directory.Delete(dir, true);
			}
		}
	}
}
