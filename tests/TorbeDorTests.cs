using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
	public class TorbeDorTests
	{
		/// <summary>
		/// Runs TorbeDor.exe under mono with method tracing of its own namespace, so the switches it
		/// took show as setter calls.
		/// </summary>
		[Fact]
		public void SwitchesAreReadInPairsInAnyCaseAndTheRunEndsQuietly()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "torbedor-test")).FullName;
			ProcessStartInfo start = new ProcessStartInfo("mono",
				"--trace=N:TorbeDor \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorbeDor.exe") + "\" -s myhost --PATH \"" + dir + "\" -V");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;

			using (Process run = Process.Start(start))
			{
				string trace = run.StandardOutput.ReadToEnd();
				string errors = run.StandardError.ReadToEnd();
				Assert.True(run.WaitForExit(60000));

				Assert.Equal(0, run.ExitCode);
				Assert.Equal("", errors);
				Assert.Contains("set_ServerName (string)(", trace);
				Assert.Contains(":myhost])", trace);
				Assert.Contains(":" + dir + "])", trace);
				// The trailing -V has no value, so it is ignored.
				Assert.DoesNotContain("set_DotNetVersion", trace);
				Assert.Contains("ENTER: TorbeDor.IISSetup:CreateVDir", trace);
			}
		}
	}
}
