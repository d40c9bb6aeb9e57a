/*
 * Drives the help desk site over HTTP through a signed-in Browser from SiteFixture, posting forms
 * and reading back pages to check the Welcome notices, the forum tree and the help popup. Most
 * tests pull a link, an id or a button name out of one page with a regex and feed it into the next
 * request, so each step depends on the markup of the step before. The WatchDog tests instead build
 * raw SOAP 1.1 envelopes with Soap, which shares a session between calls only through the
 * CookieContainer passed to it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Xunit;

namespace Tests
{
	/// <summary>The Welcome tab's notices, the forum and help tree and the WatchDog web service, over HTTP.</summary>
	public class WelcomeForumWatchDogTests : IClassFixture<SiteFixture>
	{
		/// <summary>
		/// Serves both as the XML namespace of each method element in Soap and as the prefix of its
		/// SOAPAction header.
		/// </summary>
		const string WatchDogNs = "http://uploads.example:1120/rma/WebServices/WatchDog.asmx";
		readonly SiteFixture site;

		public WelcomeForumWatchDogTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>This instance's page for a link the code wrote as http://localhost/helpdesk/rma_htm/...</summary>
		string Local(string link)
		{
			return site.Url(new Uri(link).PathAndQuery.Substring("/helpdesk/rma_htm/".Length));
		}

		/// <summary>Posts a notice from the Welcome pane's add-notice link; returns the page it leads to</summary>
		string PostNotice(Browser b, string type, string text)
		{
			string welcome = b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read"));
			// The captured href is still HTML-encoded, with &amp; between parameters, and is
			// relative to panes/welcome/, hence the decode and the prefix on the next line.
			string add = HttpUtility.HtmlDecode(Regex.Match(welcome, "<a href=\"([^\"]*viewNoticePane.aspx\\?Mode=Insert[^\"]*)\"").Groups[1].Value);
			b.Get(site.Url("panes/welcome/" + add));
			return b.Post("ddlNoticeType", type, "txtMessage", text, "btnConfirmInsert", "Post notice");
		}

		[Fact]
		public void NoticePostedFromTheWelcomeTabIsListedUpdatedAndHidden()
		{
			Browser b = site.SignIn();
			string read = PostNotice(b, "ORG", "Notice of the organisation");
			// The notice id is read from the browser's address after the post, not from the page
			// body.
			string id = Regex.Match(b.Url, "notice=(\\d+)").Groups[1].Value;
			Assert.Contains("Notice of the organisation", read);
			Assert.Contains("Organisation notice", b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read")));

			b.Get(site.Url("panes/welcome/viewNoticePane.aspx?Mode=Update&notice=" + id));
			b.Post("txtNoticeId", id, "ddlNoticeType", "ORG", "txtMessage", "Notice updated", "btnConfirmUpdate", "Save notice");
			string welcome = b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read"));
			Assert.Contains("Notice updated", welcome);
			Assert.DoesNotContain("Notice of the organisation", welcome);

			// Hide folds that notice, and only that one, to one line with a Show button, in this browser's RazorPrefs cookie
			PostNotice(b, "BCAST", "Another notice");
			welcome = b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read"));
			// Singleline lets the lazy .*? cross line breaks, so this finds the first Hide
			// button's field name that follows the updated notice's text.
			string hide = Regex.Match(welcome, "Notice updated.*?name=\"([^\"]*btnHide)\"", RegexOptions.Singleline).Groups[1].Value;
			b.Post(hide, "Hide");
			welcome = b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read"));
			Assert.Matches("Notice updated</td><td><input type=\"submit\" name=\"[^\"]*btnUnHide\"", welcome);
			Assert.Contains("<br><br> Another notice", welcome);
			// A second signed-in browser starts with its own cookies, so it must still show the
			// hidden notice in full.
			Assert.Contains("<br><br> Notice updated", site.SignIn().Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read")));
		}

		[Fact]
		public void NoticeWithNoTextIsPostedAndListed()
		{
			Browser b = site.SignIn();
			string before = Regex.Match(b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read")), "You have (\\w+) notice").Groups[1].Value;
			PostNotice(b, "BCAST", "");
			// Even an empty message leads to the read page of a newly numbered notice.
			Assert.Matches("Mode=Read&notice=\\d+", b.Url);
			string after = Regex.Match(b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read")), "You have (\\w+) notice").Groups[1].Value;
			// The welcome pane spells zero as "no", so "no" must become 1, while for example "3"
			// must become 4.
			Assert.Equal(before == "no" ? 1 : int.Parse(before) + 1, int.Parse(after));
		}

		/// <summary>The tree of the General forum (1) as the forum pane shows it once that forum is chosen</summary>
		string ForumTree(Browser b)
		{
			b.Get(site.Url("panes/btforum/helpPopup.aspx"));
			return b.Post("ddlForumId", "1", "btnView", "Forum");
		}

		/// <summary>Posts a topic (parent "") or reply from the message frame; returns the new message's id</summary>
		string PostMessage(Browser b, string parent, string subject, string text)
		{
			b.Get(site.Url("panes/btforum/viewForumMessage.aspx?Mode=Insert&forumId=1&forumMessageId=" + parent));
			b.Post("ddlForumId", "1", "ddlForumMessageId", parent, "txtSubject", subject, "txtMessage", text, "btnConfirmInsert", "Post");
			// The pattern allows dots because replies carry dotted ids; an empty string comes back
			// if the address has no forumMessageId.
			return Regex.Match(b.Url, "forumMessageId=([\\d.]+)").Groups[1].Value;
		}

		[Fact]
		public void ForumTopicReplyAndEditShowInTheTree()
		{
			Browser b = site.SignIn();
			string topic = PostMessage(b, "", "Printer question", "Which printer?");
			Assert.Contains("Which printer?", b.Page);
			string reply = PostMessage(b, topic, "Re: printer", "The one upstairs");
			// A first reply is numbered under its parent, so topic "12" gives "12.1".
			Assert.Equal(topic + ".1", reply);

			b.Get(site.Url("panes/btforum/viewForumMessage.aspx?Mode=Update&forumId=1&forumMessageId=" + topic));
			b.Post("ddlForumId", "1", "ddlForumMessageId", topic, "txtType", "FORUM", "txtSubject", "Printer question edited",
				"txtMessage", "Which printer, please?", "btnConfirmUpdate", "Save");
			Assert.Contains("Which printer, please?", b.Page);

			// the reply is listed right under its topic, then the new-topic node
			string tree = ForumTree(b).Replace("&amp;", "&");
			Assert.Matches(new Regex("forumMessageId=" + Regex.Escape(topic) + "\"[^>]*><b>Printer question edited</b>.*?forumMessageId="
				+ Regex.Escape(reply) + "\"[^>]*><font color='red'>System Administrator</font>.*create new topic", RegexOptions.Singleline), tree);
		}

		[Fact]
		public void RepliesAreNumberedUnderTheirMessageAndListedInThreadOrder()
		{
			Browser b = site.SignIn();
			string first = PostMessage(b, "", "First thread", "one");
			string second = PostMessage(b, "", "Second thread", "two");
			// Topic ids are plain integers handed out one after another.
			Assert.Equal(int.Parse(first) + 1, int.Parse(second));
			Assert.Equal(first + ".1", PostMessage(b, first, "Re", "a"));
			Assert.Equal(first + ".2", PostMessage(b, first, "Re", "b"));
			Assert.Equal(first + ".1.1", PostMessage(b, first + ".1", "Re", "c"));

			string tree = ForumTree(b).Replace("&amp;", "&");
			// Each id is matched with its closing quote, so "forumMessageId=7" cannot match inside
			// "forumMessageId=7.1".
			int[] at = Array.ConvertAll(new[] { first, first + ".1", first + ".1.1", first + ".2", second },
				id => tree.IndexOf("forumMessageId=" + id + "\""));
			Assert.DoesNotContain(-1, at);
			for (int i = 1; i < at.Length; i++)
				Assert.True(at[i - 1] < at[i], "thread order at " + i);
		}

		[Fact]
		public void HelpButtonOpensTheHelpTreeAndItsMessage()
		{
			Browser b = site.SignIn();
			string welcome = b.Get(site.Url("panes/welcome/welcomePane.aspx?Mode=Read"));
			// The onclick holds window.open with its quotes encoded as &#39;, so the capture runs
			// up to the next ampersand.
			string frame = Regex.Match(welcome, "id=\"btnHelp\"[^>]*window.open\\(&#39;([^&]*)&#39;").Groups[1].Value;
			string popup = Regex.Match(b.Get(Local(frame)), "<iframe src=\"([^\"]*)\"").Groups[1].Value;
			string tree = b.Get(Local(HttpUtility.HtmlDecode(popup)));
			string help = HttpUtility.HtmlDecode(Regex.Match(tree, "href=\"(viewHelpMessage.aspx[^\"]*)\" target=\"viewForumMessageFrame\"").Groups[1].Value);
			Assert.Contains("The Welcome tab lists the notices meant for you", b.Get(site.Url("panes/btforum/" + help)));
		}

		/// <summary>Calls a WatchDog web method over SOAP 1.1; returns its result element's text</summary>
		internal static string Soap(CookieContainer session, string url, string method, string body)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.CookieContainer = session;
			req.Method = "POST";
			req.ContentType = "text/xml; charset=utf-8";
			// SOAP 1.1 names the operation in a quoted SOAPAction header built from the namespace
			// and the method name.
			req.Headers["SOAPAction"] = "\"" + WatchDogNs + "/" + method + "\"";
			byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
				+ "<soap:Body><" + method + " xmlns=\"" + WatchDogNs + "\">" + body + "</" + method + "></soap:Body></soap:Envelope>");
			using (Stream s = req.GetRequestStream())
				s.Write(data, 0, data.Length);
			XmlDocument reply = new XmlDocument();
			try
			{
				using (WebResponse res = req.GetResponse())
					reply.Load(res.GetResponseStream());
			}
			catch (WebException e)
			{
				// A SOAP fault arrives as an HTTP error status, which HttpWebRequest throws as a
				// WebException, so the fault body is read from the exception's response.
				using (e.Response)
					reply.Load(e.Response.GetResponseStream());
				return "fault: " + reply.GetElementsByTagName("faultstring")[0].InnerText;
			}
			// ASP.NET web services wrap a method's return value in an element named after the
			// method plus "Result"; only the first such element is read.
			return reply.GetElementsByTagName(method + "Result")[0].InnerText;
		}

		internal static string LoginHandle(string user, string password)
		{
			// The handle is "user@password" encoded as UTF-16 (Encoding.Unicode) bytes, then
			// Base64, wrapped in the loginHandle element.
			return "<loginHandle>" + Convert.ToBase64String(Encoding.Unicode.GetBytes(user + "@" + password)) + "</loginHandle>";
		}

		[Fact]
		public void WatchDogLogsInAndDrawsTheUsersTicketsAsPng()
		{
			// the count of the user's tickets: TicketTests, where tickets are raised with an owner
			string url = site.Url("../WebServices/WatchDog.asmx");
			CookieContainer session = new CookieContainer();
			// Reusing the same CookieContainer carries the login's session cookie to the GetGraph
			// call below.
			Assert.Equal("true", Soap(session, url, "Login", LoginHandle("admin", "admin")));

			byte[] png = Convert.FromBase64String(Soap(session, url, "GetGraph", ""));
			// The first four bytes of the decoded result must be the PNG signature.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
		}

		[Fact]
		public void WatchDogRefusesAWrongPassword()
		{
			string url = site.Url("../WebServices/WatchDog.asmx");
			CookieContainer session = new CookieContainer();
			// Contains passes whether the refusal comes back as a "fault: " string or as the
			// method's result text.
			Assert.Contains("Unable to find the username or password", Soap(session, url, "Login", LoginHandle("admin", "wrong")));
			// the refused caller counts no one's tickets
			Assert.True(int.Parse(Soap(session, url, "GetNewJobCount", "")) <= 0);
		}
	}
}
