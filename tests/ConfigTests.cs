using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Config tab over HTTP, signed in as admin with the trial running: the tree, the record
	/// panes, the system pane (parameters, factory defaults, licence, workflow matrix) and the
	/// page rules they rest on (guiConfig permissions, the own-profile rule, KeysSatisfied).
	/// </summary>
	public class ConfigTests : IClassFixture<TrialSiteFixture>
	{
		readonly TrialSiteFixture site;

		public ConfigTests(TrialSiteFixture site)
		{
			this.site = site;
		}

		string Pane(string page)
		{
			return new Uri(new Uri(site.TabPage), "../../panes/configuration/" + page).ToString();
		}

		Browser SignIn(string user, string password)
		{
			Browser b = site.SignIn(user, password);
			Assert.True(!b.Page.Contains("name=\"txtPassword\""), Regex.Match(b.Page, "<span id=\"lblMessage\"[^>]*>([^<]*)").Groups[1].Value);
			return b;
		}

		/// <summary>Signs out, which gives the login back to the trial's few concurrent logins.</summary>
		void SignOut(Browser b)
		{
			b.Get(site.TabPage);
			b.Post("btnLogout", "Sign out");
		}

		/// <summary>Posts the page's form as a browser does: its text, hidden and password inputs, the chosen options and the given fields.</summary>
		static string Submit(Browser b, params string[] fields)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (Match m in Regex.Matches(b.Page, "<input([^>]*)>"))
			{
				string type = Attribute(m.Groups[1].Value, "type") ?? "text", name = Attribute(m.Groups[1].Value, "name");
				if (name != null && !name.StartsWith("__") && (type == "text" || type == "hidden" || type == "password"))
					form[name] = Attribute(m.Groups[1].Value, "value") ?? "";
			}
			foreach (Match m in Regex.Matches(b.Page, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
			{
				Match option = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (!option.Success)
					option = Regex.Match(m.Groups[2].Value, "<option[^>]* value=\"([^\"]*)\"");
				form[Attribute(m.Groups[1].Value, "name")] = HttpUtility.HtmlDecode(option.Groups[1].Value);
			}
			for (int i = 0; i < fields.Length; i += 2)
				form[fields[i]] = fields[i + 1];
			List<string> all = new List<string>();
			foreach (KeyValuePair<string, string> f in form)
			{
				all.Add(f.Key);
				all.Add(f.Value);
			}
			return b.Post(all.ToArray());
		}

		static string Attribute(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
			return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
		}

		static string Field(string page, string id)
		{
			return Attribute(Regex.Match(page, "<input[^>]* id=\"" + id + "\"[^>]*>").Value, "value");
		}

		/// <summary>Creates a record in a pane opened in Insert mode, checks it is read back, updates one field and checks that.</summary>
		string CreateAndUpdate(Browser b, string insertPage, string nameField, string name, string field, string value)
		{
			b.Get(Pane(insertPage));
			Submit(b, nameField, name, "btnConfirmInsert", "Apply");
			Assert.Contains("Mode=Read", b.Url);
			Assert.Equal(name, Field(b.Page, nameField));
			string read = b.Url;
			Submit(b, "btnUpdate", "Modify");
			Submit(b, field, value, "btnConfirmUpdate", "Apply");
			Assert.Equal(value, Field(new Browser2(b).Get(read), field));
			return read;
		}

		/// <summary>Reads a page with the browser's session without changing its last page.</summary>
		class Browser2
		{
			readonly Browser b;
			public Browser2(Browser b) { this.b = b; }
			public string Get(string url) { return System.Text.Encoding.UTF8.GetString(b.GetBytes(url)); }
		}

		string Tree(Browser b)
		{
			return HttpUtility.HtmlDecode(new Browser2(b).Get(Pane("configListPane.aspx?Mode=Read")));
		}

		[Fact]
		public void ConfigPaneFramesTheTreeAndTheRecordPanes()
		{
			Browser b = SignIn("admin", "admin");
			string pane = b.Get(Pane("configPane.aspx?Mode=Read"));
			Assert.Contains("name=\"listFrame\"", pane);
			Assert.Contains("name=\"detailFrame\"", pane);
			string tree = Tree(b);
			Assert.Contains("Support Organisation", tree);
			Assert.Contains("viewOrganisationPane.aspx?Mode=Insert", tree);
		}

		[Fact]
		public void EveryFieldOfTheConfigAndSystemPanesHasItsLegend()
		{
			Browser b = SignIn("admin", "admin");
			foreach (string page in new string[] { "viewOrganisationPane.aspx?Mode=Insert", "viewCustomerPane.aspx?Mode=Insert&Organisation=1",
				"viewFactoryPane.aspx?Mode=Insert&client=1", "viewSupportingOrgPane.aspx?Mode=Insert&client=1",
				"viewUserPane.aspx?Mode=Insert&Context=SupportingOrg&organisation=1&supportingOrg=1", "viewServElemsPane.aspx?Mode=Insert&organisation=1",
				"viewContractPane.aspx?Mode=Insert", "viewSystemPane.aspx?Mode=Update" })
			{
				string form = b.Get(Pane(page));
				form = form.Substring(0, form.IndexOf("type=\"submit\""));
				MatchCollection fields = Regex.Matches(form, "<(input|select)(?![^>]*type=\"hidden\")[^>]* id=\"([^\"]*)\"");
				Assert.True(fields.Count > 2, page);
				foreach (Match field in fields)
					Assert.Matches("class=\"Legend\">&nbsp;\\w[^<]*</td>\\s*<td[^>]*>\\s*<" + field.Groups[1].Value + "[^>]* id=\"" + field.Groups[2].Value + "\"", form);
			}
		}

		[Fact]
		public void OrganisationIsCreatedUpdatedAndShownInTheTree()
		{
			Browser b = SignIn("admin", "admin");
			CreateAndUpdate(b, "viewOrganisationPane.aspx?Mode=Insert", "txtClientName", "Org One", "txtClientName", "Org One Ltd");
			Assert.Contains("Org One Ltd", Tree(b));
		}

		[Fact]
		public void OrganisationWithoutNameIsRefused()
		{
			Browser b = SignIn("admin", "admin");
			b.Get(Pane("viewOrganisationPane.aspx?Mode=Insert"));
			Submit(b, "txtClientName", " ", "btnConfirmInsert", "Apply");
			Assert.Contains("Mode=Insert", b.Url);
			Assert.Contains("Error at control:txtClientName", b.Page);
		}

		int NewOrganisation(Browser b, string name)
		{
			b.Get(Pane("viewOrganisationPane.aspx?Mode=Insert"));
			Submit(b, "txtClientName", name, "btnConfirmInsert", "Apply");
			return int.Parse(Regex.Match(b.Url, "organisation=(\\d+)").Groups[1].Value);
		}

		[Fact]
		public void CustomerSiteIsCreatedUnderItsOrganisationAndUpdated()
		{
			Browser b = SignIn("admin", "admin");
			int org = NewOrganisation(b, "Org Two");
			CreateAndUpdate(b, "viewCustomerPane.aspx?Mode=Insert&Organisation=" + org, "txtSiteName", "Two HQ", "txtPostCode", "AB1 2CD");
			Assert.Contains("viewCustomerPane.aspx?Mode=Read&organisation=" + org + "&customer=", Tree(b));
		}

		[Fact]
		public void FactoryIsCreatedAndUpdated()
		{
			Browser b = SignIn("admin", "admin");
			int org = NewOrganisation(b, "Org Three");
			CreateAndUpdate(b, "viewFactoryPane.aspx?Mode=Insert&client=" + org, "txtSiteName", "Three Works", "txtSwitchboard", "0123 456");
			Assert.Contains("Three Works", Tree(b));
		}

		[Fact]
		public void SupportingOrganisationIsCreatedAndUpdated()
		{
			Browser b = SignIn("admin", "admin");
			CreateAndUpdate(b, "viewSupportingOrgPane.aspx?Mode=Insert&client=1", "txtSiteName", "Night Desk", "txtAddress", "1 Night Road");
			Assert.Contains("Night Desk", Tree(b));
		}

		[Fact]
		public void ServiceElementIsCreatedAndUpdated()
		{
			Browser b = SignIn("admin", "admin");
			int org = NewOrganisation(b, "Org Four");
			CreateAndUpdate(b, "viewServElemsPane.aspx?Mode=Insert&organisation=" + org, "txtServElemName", "PC-42", "txtMemory", "16GB");
			Assert.Contains("PC-42", Tree(b));
		}

		[Fact]
		public void ServiceElementNodeListsItsComponents()
		{
			Browser b = SignIn("admin", "admin");
			int org = NewOrganisation(b, "Org Five");
			b.Get(Pane("viewServElemsPane.aspx?Mode=Insert&organisation=" + org));
			Submit(b, "txtServElemName", "PC-43", "txtMemory", "32GB", "btnConfirmInsert", "Apply");
			Func<string, string> node = page => { string tree = HttpUtility.HtmlDecode(page); int at = tree.IndexOf("PC-43"); return tree.Substring(at, tree.IndexOf("+ Add new service element", at) - at); };
			b.Get(Pane("configListPane.aspx?Mode=Read"));
			Assert.Matches(new Regex(">Computer</a>.*<b>Memory</b> : 32GB</a>.*>Printers</a>", RegexOptions.Singleline), node(b.Page));
			// the tree posted back, as a save's redraw does
			Assert.Matches(new Regex(">Computer</a>.*>CPU</a>.*>Printers</a>", RegexOptions.Singleline), node(b.Post()));
		}

		[Fact]
		public void ServiceElementNeedsItsOrganisationKey()
		{
			// KeysSatisfied: Apply stays disabled while the key drop-down has no organisation
			Browser b = SignIn("admin", "admin");
			Assert.Matches("<input type=\"submit\" name=\"btnConfirmInsert\"[^>]* disabled=", b.Get(Pane("viewServElemsPane.aspx?Mode=Insert")));
			Assert.DoesNotMatch("<input type=\"submit\" name=\"btnConfirmInsert\"[^>]* disabled=", b.Get(Pane("viewServElemsPane.aspx?Mode=Insert&organisation=1")));
		}

		[Fact]
		public void ContractIsCreatedAndUpdated()
		{
			Browser b = SignIn("admin", "admin");
			CreateAndUpdate(b, "viewContractPane.aspx?Mode=Insert", "txtContractName", "Gold cover", "txtDescription", "Around the clock");
			Assert.Contains("Gold cover", Tree(b));
		}

		/// <summary>Creates a SUPP user of the support desk through the user pane; returns the person id.</summary>
		int NewSupporter(Browser admin, string user)
		{
			admin.Get(Pane("viewUserPane.aspx?Mode=Insert&Context=SupportingOrg&organisation=1&supportingOrg=1"));
			Submit(admin, "txtUserName", user, "txtPassword", "pw-" + user, "txtForenames", "Sam", "txtLastName", user,
				"ddlAccessLevel", "SUPP", "ddlProfile", "ALL", "btnConfirmInsert", "Apply");
			Assert.Equal(user, Field(admin.Page, "txtUserName"));
			return int.Parse(Regex.Match(admin.Url, "person=(\\d+)").Groups[1].Value);
		}

		[Fact]
		public void NewSupporterSignsInAndUpdatesOwnProfileOnly()
		{
			Browser admin = SignIn("admin", "admin");
			int sam = NewSupporter(admin, "sam");
			Assert.Contains("(sam)", Tree(admin));

			Browser b = SignIn("sam", "pw-sam");
			try
			{
				// the Welcome tab's profile link: viewUserPane in Update mode for the user's own person
				string welcome = b.Get(new Uri(new Uri(site.TabPage), "../../panes/welcome/welcomePane.aspx?Mode=Read").ToString());
				string profile = HttpUtility.HtmlDecode(Regex.Match(welcome, "<a href=\"([^\"]*viewUserPane[^\"]*)\"").Groups[1].Value);
				Assert.Contains("Mode=Update", profile);
				Assert.Contains("person=" + sam, profile);
				b.Get(new Uri(new Uri(b.Url), profile).ToString());
				Submit(b, "txtEmail", "sam@example.org", "btnConfirmUpdate", "Apply");
				string read = new Browser2(b).Get(Pane("viewUserPane.aspx?Mode=Read&organisation=1&person=" + sam));
				Assert.Equal("sam@example.org", Field(read, "txtEmail"));
				b.Get(Pane("viewUserPane.aspx?Mode=Update&organisation=1&customer=1&person=1"));
				Assert.Contains("badpage.aspx?Msg=GuiConfigCannotUpdate", b.Url);
			}
			finally
			{
				SignOut(b);
			}
		}

		[Fact]
		public void UserNameIsTakenOnce()
		{
			Browser admin = SignIn("admin", "admin");
			NewSupporter(admin, "kim");
			admin.Get(Pane("viewUserPane.aspx?Mode=Insert&Context=SupportingOrg&organisation=1&supportingOrg=1"));
			Submit(admin, "txtUserName", "KIM", "btnConfirmInsert", "Apply");
			Assert.Contains("Mode=Insert", admin.Url);
			Assert.Contains("Error at control:txtUserName", admin.Page);
		}

		[Fact]
		public void UserLanguageAndLiveryAreKept()
		{
			Browser b = SignIn("admin", "admin");
			b.Get(Pane("viewUserPane.aspx?Mode=Insert&Context=SupportingOrg&organisation=1&supportingOrg=1"));
			Submit(b, "txtUserName", "ann", "ddlLanguage", "en", "txtLivery", "Skin_A", "btnConfirmInsert", "Apply");
			Assert.Contains("Mode=Read", b.Url);
			Assert.Contains("<option selected=\"selected\" value=\"en\">", b.Page);
			Assert.Equal("Skin_A", Field(b.Page, "txtLivery"));
		}

		[Fact]
		public void GuiConfigKeepsSupportersToReading()
		{
			Browser admin = SignIn("admin", "admin");
			NewSupporter(admin, "lee");
			Browser b = SignIn("lee", "pw-lee");
			try
			{
				b.Get(Pane("viewOrganisationPane.aspx?Mode=Insert"));
				Assert.Contains("badpage.aspx?Msg=GuiConfigCannotInsert", b.Url);
				Assert.DoesNotContain("name=\"btnUpdate\"", b.Get(Pane("viewOrganisationPane.aspx?Mode=Read&organisation=1")));
				b.Get(Pane("viewSystemPane.aspx?Mode=Read"));
				Assert.Contains("badpage.aspx?Msg=GuiConfigCannotRead", b.Url);
			}
			finally
			{
				SignOut(b);
			}
		}

		[Fact]
		public void SystemParameterIsKeptAndFactoryResetBringsBackTheDefault()
		{
			Browser b = SignIn("admin", "admin");
			b.Get(Pane("viewSystemPane.aspx?Mode=Read"));
			Submit(b, "btnUpdate", "Modify");
			Submit(b, "DefaultTicketClass", "HW", "btnConfirmUpdate", "Apply");
			Assert.Equal("HW", Field(new Browser2(b).Get(Pane("viewSystemPane.aspx?Mode=Read")), "DefaultTicketClass"));
			Submit(b, "btnFactoryReset", "Factory defaults");
			Assert.Equal("REQUEST", Field(new Browser2(b).Get(Pane("viewSystemPane.aspx?Mode=Read")), "DefaultTicketClass"));
		}

		[Fact]
		public void LicencePageDescribesTheTrialAndRefusesAMadeUpKey()
		{
			Browser b = SignIn("admin", "admin");
			string page = b.Get(Pane("viewSystemPane.aspx?Mode=Read"));
			Assert.Contains("Limited Trial license", page);
			string licence = Regex.Match(page, "<div id=\"licence\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
			Submit(b, "txtLicenceKey", "A2345-6789A-BCDEF-GH234", "btnAddKey", "Add key");
			Assert.Contains("The licence key is not valid.", b.Page);
			Assert.Equal(licence, Regex.Match(b.Get(Pane("viewSystemPane.aspx?Mode=Read")), "<div id=\"licence\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value);
			site.Sql("DO $$ BEGIN IF EXISTS (SELECT 1 FROM system_parameter WHERE parameter_name ILIKE 'KEY%') THEN RAISE 'a key was kept'; END IF; END $$");
		}

		[Fact]
		public void WorkflowMatrixListsTheTicketStatesPerAccessLevel()
		{
			Browser b = SignIn("admin", "admin");
			string page = b.Get(Pane("viewSystemPane.aspx?Mode=Read"));
			string supporter = page.Substring(page.IndexOf("(SUPP)"));
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "start.sh")))
				repo = Path.GetDirectoryName(repo.TrimEnd('/'));
			XmlDocument states = new XmlDocument();
			states.Load(Path.Combine(repo, "galraria.rma/site/solsania.xml/TicketStatus.xml"));
			foreach (XmlNode value in states.SelectNodes("/domains/domain/value"))
				Assert.Contains(">" + value.InnerText + "</td>", supporter);
		}
	}
}
