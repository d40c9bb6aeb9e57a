using System;
using System.Data;
using galraria.rma.LordaLiaUK;
using solsania.components;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Release rows sorted into their tree parts, as the downloads tree and the upload service create them.
	/// </summary>
	public class ReleaseSpecifierTests
	{
		/// <summary>
		/// One row shaped like the SDS_GET_RELEASE_LIST results.
		/// </summary>
		private static DataRow Row(string classification, string category, string release, string status, string fileName)
		{
			DataTable table = new DataTable("RELEASES");
			foreach (string column in new string[] { "ID", "RELEASE_STRING", "CLASSIFICATION", "CATEGORY", "SUB_CATEGORY", "STATUS", "FILE_NAME", "TITLE", "SUBJECT" })
				table.Columns.Add(column);
			table.Columns.Add("RELEASE_DATE", typeof(DateTime));
			table.Columns.Add("AUX_INFO_1");
			table.Columns.Add("AUX_INFO_2");
			table.Columns.Add("AUX_INFO_3");
			return table.Rows.Add("7", release, classification, category, "", status, fileName, "", "");
		}

		[Fact]
		public void SoftwareReleaseSplitsIntoThreeNumbersAndATextFourthPart()
		{
			IReleaseSpecifier rel = ReleaseSpecifier.Create(Row("Software", "server", "1.2.3.4a.5", "Visible", "a&b.zip"));

			Assert.Equal(new object[] { 1, 2, 3, "4a.5" }, rel.Components);
			Assert.Equal("1.2", rel.PartialString(2));
			Assert.Equal("1.2.3.4a.5", rel.FullString);
			Assert.True(rel.Encapsulates("1.2.3"));
			Assert.Equal(new string[] { "software", "1", "2", "3", "4a.5" }, rel.RemotePath);
			Assert.Equal("server &nbsp;<font color=darkgreen>Visible</font> &nbsp;<font color=gray>a&amp;b.zip</font>", rel.ItemDescription);
			Assert.Equal("viewSoftwareDetails.aspx?Mode=Read&ID=7", rel.ViewUrl);
		}

		[Fact]
		public void ReleaseStringOutsideTheClassificationsFormatIsRefused()
		{
			Assert.Throws<ArgumentException>(() => ReleaseSpecifier.Create(Row("SOFTWARE", "server", "10.2", "Hidden", "")));
		}

		[Fact]
		public void UnknownClassificationIsRefused()
		{
			Assert.Throws<ArgumentException>(() => ReleaseSpecifier.Create(Row("Firmware", "server", "1.2", "Hidden", "")));
		}

		[Fact]
		public void PermissionsRowBecomesAnUploadableNodeOfItsRelease()
		{
			IReleaseSpecifier rel = ReleaseSpecifier.Create(Row("software.patches", "PERMISSIONS", "1.2.3.4", "Visible", ""));

			Assert.IsAssignableFrom<IReleaseSpecifier2>(rel);
			Assert.Equal("1.2.3.4", rel.FullString);
			Assert.Equal("permissions", rel.ItemDescription);
			Assert.False(rel.IsDocument);
			Assert.Equal("viewUploadDetails.aspx?Mode=Read&ID=7", rel.ViewUrl);
		}

		[Fact]
		public void CoreNetworkReleaseSplitsIntoCategoryAndDate()
		{
			IReleaseSpecifier rel = ReleaseSpecifier.Create(Row("CoreNetwork", "dns", "dns_2003/10/15", "Deleted", ""));

			Assert.Equal(new object[] { "dns", "2003/10/15" }, rel.Components);
			Assert.Equal("dns", rel.PartialString(0));
			Assert.Equal("dns_2003/10/15", rel.FullString);
			Assert.Equal(new string[] { "corenetwork", "dns_2003_10_15" }, rel.RemotePath);
			Assert.Equal("Domain Name Controller &nbsp;<font color=gray>Deleted</font>", rel.ItemDescription);
		}

		[Fact]
		public void WhitepaperPathFollowsItsReleaseAndToolsOfOneTitleAreEqual()
		{
			Assert.Equal(new string[] { "whitepaper", "1", "2", "3", "4" }, ReleaseSpecifier.Create(Row("White.Paper", "paper", "1.2.3.4", "Visible", "")).RemotePath);
			IReleaseSpecifier tools = ReleaseSpecifier.Create(Row("Tools", "kit", "Flash tool", "Visible", ""));
			Assert.True(tools.IsEqual(ReleaseSpecifier.Create(Row("Tools", "kit", "Flash tool", "Visible", ""))));
		}

		[Fact]
		public void KpiRowsAreSortedByClientAndSite()
		{
			DataTable table = new DataTable("KPI");
			foreach (string column in new string[] { "ID", "CATEGORY", "CLIENT_ID", "CLIENT_NAME", "SITE_ID", "SITE_NAME" })
				table.Columns.Add(column);
			IReleaseSpecifier rel = ReleaseSpecifier.Create(table.Rows.Add("3", "kpi", "1", "Acme", "2", "Leeds"));

			Assert.Equal("Acme,Leeds", rel.PartialString(2));
			Assert.True(rel.Encapsulates("Acme,Leeds"));
		}
	}
}
