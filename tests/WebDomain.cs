using System;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("Tests.WebDomain", "Tests")]

namespace Tests
{
	/// <summary>
	/// Starts the tests in a domain that System.Web's configuration can read as an application
	/// rooted at the test folder: once a control has touched it, every configuration read of the
	/// process goes through it.
	/// </summary>
	public class WebDomain : XunitTestFramework
	{
		public WebDomain(IMessageSink sink) : base(sink)
		{
			AppDomain.CurrentDomain.SetData(".appVPath", "/");
			AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
		}
	}
}
