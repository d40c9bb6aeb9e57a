/*
 * Drives the Tickets tab end to end over HTTP. Every test in TicketTests signs in through the
 * shared trial fixture to get a Browser, loads a pane, posts its form through the private helpers,
 * and reads results back from the returned HTML with regular expressions. Raise, Update and
 * AddNote change data, while List, Row, Modified and DetailPane read it back. Some tests set up
 * rows straight through SQL or call the WatchDog SOAP service. A second class checks that a
 * session without the trial is sent to the restricted-access page.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Tickets tab over HTTP, signed in as admin with the trial running in the instance's own
	/// registry: raise, list and search, open and update, change state, notes with attachments,
	/// the summary download, the jump box and the response chart.
	/// </summary>
	public class TicketTests : IClassFixture<TrialSiteFixture>
	{
		/// <summary>
		/// One fixture instance is shared by all tests of this class, so tickets raised by earlier
		/// tests stay in the site's lists. That is why many checks look for one row by id or narrow
		/// the list with a keyword.
		/// </summary>
		readonly TrialSiteFixture site;

		public TicketTests(TrialSiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Raises a ticket through the new-ticket pane, with an owner (person id) or none; its number</summary>
		int Raise(Browser b, string summary, string detail, string owner = "0")
		{
			// Loads the insert pane first, because the post that follows submits this page's form.
			// Priority 20 and class HW are fixed; only summary, detail and owner vary.
			b.Get(site.Url("panes/tickets/viewTicketPane_Standard.aspx?Mode=Insert&organisation=1&customer=1&person=1"));
			b.Post("inputPageMode", "Insert", "txtShortDescription", summary, "txtFullDescription", detail,
				"ddlPriority", "20", "ddlClass", "HW", "ddlOwner", owner, "btnConfirmInsert", "Apply");
			// After the insert, the browser ends on a URL carrying callid=N, and N is the new
			// ticket's number. If the insert is refused nothing matches, and int.Parse of the
			// empty group throws FormatException.
			return int.Parse(Regex.Match(b.Url, "callid=(\\d+)").Groups[1].Value);
		}

		/// <summary>The ticket list with a status filter, a date filter and a keyword</summary>
		string List(Browser b, string filter, string days, string keyword)
		{
			// filter is a ddlTicketFilter value such as JOBS-ACTIV or JOBS-CLOSE, and days is a
			// ddlDateFilter value. The filter test shows 7 leaving out a ticket aged 10 days while
			// 31 keeps it. Returns the HTML of the listed page.
			b.Get(site.Url("panes/tickets/ticketPane.aspx?Mode=Read"));
			return b.Post("inputPageMode", "Read", "ddlTicketFilter", filter, "ddlDateFilter", days, "txtKeyword", keyword, "btnView", "View");
		}

		/// <summary>Saves the ticket's update pane with a summary and a state</summary>
		void Update(Browser b, int id, string summary, string status)
		{
			// Every update also posts the detail as "detail", priority 30 and class SW, whatever
			// the ticket held before.
			b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Update&callId=" + id));
			b.Post("inputPageMode", "Update", "txtCallId", id.ToString(), "txtShortDescription", summary,
				"txtFullDescription", "detail", "ddlPriority", "30", "ddlClass", "SW", "ddlStatus", status, "btnConfirmUpdate", "Apply");
		}

		/// <summary>Adds a note with an attached file through the note pane</summary>
		void AddNote(Browser b, int id, string text, string file, byte[] content)
		{
			b.Get(site.Url("panes/tickets/viewJobNotePane.aspx?Mode=Insert&callid=" + id));
			// The post is multipart, carrying the file under fileAttachment next to the note text.
			// Callers then read the note list, edit links or chart image from the page it leaves
			// in b.Page.
			b.PostFile("fileAttachment", file, content, "inputPageMode", "Insert", "txtNoteText", text, "btnConfirmInsertNote", "Apply");
		}

		/// <summary>Follows a pane's script to the tab page; the pane of its detail frame</summary>
		string DetailPane(Browser b, string script)
		{
			// The pane answers with a script that sets self.top.location. Its target is resolved
			// against the current URL and loaded as the tab page.
			string top = Regex.Match(script, "self.top.location=\"([^\"]*)\"").Groups[1].Value;
			b.Get(new Uri(new Uri(b.Url), top).ToString());
			// The detail frame's src is HTML-encoded in the markup, with ampersands as &amp;, so
			// it is decoded before use.
			string pane = HttpUtility.HtmlDecode(Regex.Match(b.Page, "<iframe name=\"detailFrame\"[^>]* src=\"([^\"]*)\"").Groups[1].Value);
			// Only the path and query of the resolved src are kept and put on the tab page's base.
			// The pane is therefore requested on the tab page's scheme, host and port, whatever
			// host the src names.
			return b.Get(new Uri(new Uri(site.TabPage), new Uri(new Uri(site.TabPage), pane).PathAndQuery).ToString());
		}

		/// <summary>The last modified time a ticket pane shows</summary>
		static string Modified(string page)
		{
			// Finds the txtModified input tag first and then its value attribute, so attribute
			// order within the tag does not matter. Returns an empty string when either is
			// missing.
			return Regex.Match(Regex.Match(page, "<input[^>]*name=\"txtModified\"[^>]*>").Value, "value=\"([^\"]*)\"").Groups[1].Value;
		}

		/// <summary>The list row (tr) of a ticket</summary>
		static string Row(string page, int id)
		{
			// Matches from a tr opening tag up to the first cell holding exactly the id, never
			// crossing a </tr>, so another ticket's row cannot be joined to it. The match keeps
			// the tr's attributes, which the colour test reads, and is empty when the ticket is
			// not on the page. For id 42, a row holding <td>142</td> does not match.
			return Regex.Match(page, "<tr[^>]*>((?!</tr>).)*?<td>" + id + "</td>", RegexOptions.Singleline).Value;
		}

		[Fact]
		public void RaisedTicketIsListedAndFoundByAKeywordOfItsDetail()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Printer jams", "The printer on floor two jams on duplex pages");
			Assert.Contains("Printer jams", b.Page);
			Assert.Contains("Printer jams", List(b, "JOBS-ACTIV", "0", ""));
			// duplex appears only in the detail, so this shows the keyword also searches the full
			// description; scanner appears in neither field.
			Assert.Contains("Printer jams", List(b, "JOBS-ACTIV", "0", "duplex"));
			Assert.DoesNotContain("Printer jams", List(b, "JOBS-ACTIV", "0", "scanner"));
			Assert.NotEqual("", Row(List(b, "JOBS-ALL", "0", ""), id));
		}

		[Fact]
		public void TicketWithoutSummaryIsRefused()
		{
			Browser b = site.SignIn();
			// Posts an empty summary with a recognisable detail, so the list check below can tell
			// whether anything was stored.
			b.Get(site.Url("panes/tickets/viewTicketPane_Standard.aspx?Mode=Insert"));
			b.Post("inputPageMode", "Insert", "txtShortDescription", "", "txtFullDescription", "Nobody said what", "btnConfirmInsert", "Apply");
			Assert.Contains("Some errors have been detected", b.Page);
			Assert.DoesNotContain("Nobody said what", List(b, "JOBS-ALL", "0", ""));
		}

		[Fact]
		public void OpenedTicketShowsItsFieldsAndKeepsAnUpdate()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Mail is slow", "Mail takes an hour to arrive");
			string page = b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Read&callid=" + id));
			Assert.Contains("value=\"Mail is slow\"", page);
			Assert.Contains("Mail takes an hour to arrive", page);
			string modified = Modified(page);
			// Waits just over a second, so the modified time written by the save below falls in a
			// later second than the one just read, even if the pane shows it only to the second.
			Thread.Sleep(1100);
			// Update leaves the pane shown after Apply in b.Page. Its modified value is compared
			// with the one read before the pause.
			Update(b, id, "Mail is very slow", "OPEN");
			// the pane shown after Apply has the ticket as it is now stored
			Assert.NotEqual(modified, Modified(b.Page));
			page = b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Read&callid=" + id));
			Assert.Contains("value=\"Mail is very slow\"", page);
			// Priority 30 is the value Update posts, so the selected option shows the priority was
			// stored along with the summary.
			Assert.Contains("<option selected=\"selected\" value=\"30\">", page);
			// an update without a summary is refused as a new ticket without one is
			Update(b, id, "", "OPEN");
			Assert.Contains("Some errors have been detected", b.Page);
			// Reloading the read pane shows the stored summary unchanged after the refused update.
			Assert.Contains("value=\"Mail is very slow\"", b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Read&callid=" + id)));
		}

		[Fact]
		public void TicketRaisedWithAnOwnerIsAllocatedToThemAndCountedByWatchDog()
		{
			Browser b = site.SignIn();
			// The WatchDog service is addressed relative to the site's base with ../ and is called
			// with its own cookie container, separate from the browser's session.
			string watchDog = site.Url("../WebServices/WatchDog.asmx");
			CookieContainer session = new CookieContainer();
			Assert.Equal("true", WelcomeForumWatchDogTests.Soap(session, watchDog, "Login", WelcomeForumWatchDogTests.LoginHandle("admin", "admin")));
			// The count is read before raising, so the checks below compare against it and not
			// against a fixed number. The tests of one class run one after another, so no other
			// test raises tickets in between.
			int before = int.Parse(WelcomeForumWatchDogTests.Soap(session, watchDog, "GetNewJobCount", ""));
			// admin is person 1
			int mine = Raise(b, "Projector bulb dead", "The projector bulb is dead", "1");
			// The owner list of the read pane has person 1 selected, which shows the owner given
			// at insert was stored.
			Assert.Contains("<option selected=\"selected\" value=\"1\">", b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Read&callid=" + mine)));
			Assert.NotEqual("", Row(List(b, "JOBS-ALLOC", "0", ""), mine));
			// Allocating the ticket to the signed-in admin raises the new job count by exactly
			// one.
			Assert.Equal(before + 1, int.Parse(WelcomeForumWatchDogTests.Soap(session, watchDog, "GetNewJobCount", "")));
			// a closed ticket is no longer counted
			Update(b, mine, "Projector bulb dead", "CLOSED");
			// Once the ticket is closed, the count is back at its value from before raising.
			Assert.Equal(before, int.Parse(WelcomeForumWatchDogTests.Soap(session, watchDog, "GetNewJobCount", "")));
		}

		[Fact]
		public void OrganisationsTicketsButtonListsOnlyItsTickets()
		{
			Browser b = site.SignIn();
			int own = Raise(b, "Kettle broken", "The kettle in the kitchen is broken");
			// Adds, straight through the sds_post_tt database function, a ticket with no
			// organisation; the Tickets list of organisation 1 must leave it out.
			site.Sql("SELECT * FROM sds_post_tt(100, 0, 0, 0, '', 'Posted by a visitor', 'No organisation', 'ref', '10.0.0.2', 'http://example.com/form')");
			// the administrator's organisation
			b.Get(site.Url("panes/configuration/viewOrganisationPane.aspx?Mode=Read&organisation=1"));
			// The Tickets button answers with a script rather than the list, so DetailPane follows
			// it to the tab page and loads the list from its detail frame.
			string list = DetailPane(b, b.Post("inputPageMode", "Read", "btnGetTicketsWithOrganisation", "Tickets"));
			Assert.NotEqual("", Row(list, own));
			Assert.DoesNotContain("Posted by a visitor", list);
		}

		[Fact]
		public void StateChangeShowsInTheListAndInTheHistory()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Disk full", "The shared disk is full");
			Update(b, id, "Disk full", "CLOSED");
			// Once closed, the ticket leaves the active list and appears in the closed one.
			Assert.Equal("", Row(List(b, "JOBS-ACTIV", "0", ""), id));
			Assert.NotEqual("", Row(List(b, "JOBS-CLOSE", "0", ""), id));
			string page = b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Read&callid=" + id));
			// Cuts the page at the history grid, so states shown elsewhere on the pane cannot
			// satisfy the pattern below.
			string history = page.Substring(page.IndexOf("id=\"grdHistory\""));
			// Expects CLOSED ahead of NEW, with the later state listed first. The (.|\n) group
			// lets the gap between them span lines.
			Assert.Matches("<td>CLOSED</td>(.|\\n)*<td>NEW</td>", history);
		}

		[Fact]
		public void NoteWithAnAttachmentIsListedAndTheFileDownloadsUnchanged()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Crash on start", "The client crashes on start");
			byte[] file = new byte[3000];
			// A fixed seed gives the same 3000 bytes on every run, so a failure can be repeated.
			new Random(8).NextBytes(file);
			AddNote(b, id, "Crash log attached", "crash.log", file);
			Assert.Contains("Crash log attached", b.Page);
			// The download link sits in a single-quoted href relative to the note pane and ends in
			// the attachment id.
			string link = Regex.Match(b.Page, "href='(\\.\\./tickets/downloadAttachment\\.aspx\\?AttachmentId=\\d+)'").Groups[1].Value;
			// The link is resolved against the current page URL, and the fetched bytes must equal
			// the uploaded ones exactly.
			Assert.Equal(file, b.GetBytes(new Uri(new Uri(b.Url), link).ToString()));
		}

		[Fact]
		public void EditedNoteKeepsItsNewText()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Monitor flickers", "The monitor flickers");
			AddNote(b, id, "Cable checked", "d.txt", Encoding.ASCII.GetBytes("d"));
			// The note list's edit link carries the note's id in its notice parameter, which the
			// posts below send back as txtNoticeId.
			string edit = Regex.Match(b.Page, "href=\"(viewJobNotePane\\.aspx\\?Mode=Read[^\"]*&notice=(\\d+))\"").Groups[1].Value;
			string note = Regex.Match(edit, "notice=(\\d+)").Groups[1].Value;
			b.Get(new Uri(new Uri(b.Url), edit).ToString());
			Assert.Contains("Cable checked", b.Page);
			// Editing takes two posts in this order. Modify on the read view switches the pane to
			// update mode, and only then does Apply on that form save the new text.
			b.Post("inputPageMode", "Read", "txtCallId", id.ToString(), "txtNoticeId", note, "txtNoteText", "Cable checked", "btnUpdateNote", "Modify");
			b.Post("inputPageMode", "Update", "txtCallId", id.ToString(), "txtNoticeId", note, "txtNoteText", "Cable replaced", "btnConfirmUpdateNote", "Apply");
			string page = b.Get(site.Url("panes/tickets/viewTicketPane.aspx?Mode=Read&callid=" + id));
			Assert.Contains("Cable replaced", page);
			// The old text must be gone from the ticket pane, which shows the note was replaced
			// rather than a second one added.
			Assert.DoesNotContain("Cable checked", page);
		}

		[Fact]
		public void HiddenTicketShowsOnlyItsHeadingUntilShownAgain()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Phone dead", "The desk phone in room 4 is dead");
			// ticketPane with a CallId lists just this ticket.
			string one = site.Url("panes/tickets/ticketPane.aspx?Mode=Read&CallId=" + id);
			b.Get(one);
			// The hide button's full name carries a prefix, so it is found by its ending,
			// hideTicket, and posted with the value Hide.
			b.Post("inputPageMode", "Read", Regex.Match(b.Page, "name=\"([^\"]*hideTicket)\"").Groups[1].Value, "Hide");
			string page = b.Get(one);
			Assert.Contains("Phone dead", page);
			// While the ticket is hidden, the summary still shows but the detail text does not.
			Assert.DoesNotContain("room 4 is dead", page);
			// The show button is looked up the same way, on the page that shows the hidden ticket.
			b.Post("inputPageMode", "Read", Regex.Match(page, "name=\"([^\"]*showTicket)\"").Groups[1].Value, "Show");
			Assert.Contains("room 4 is dead", b.Get(one));
		}

		[Fact]
		public void SummaryDownloadHoldsTheTicketsFieldsAndNotes()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "VPN drops", "The VPN drops every ten minutes");
			AddNote(b, id, "Router firmware updated", "none.txt", Encoding.ASCII.GetBytes("x"));
			// Posts from the page AddNote left loaded, sending the ticket number, and takes the
			// response body as the summary file's text.
			string summary = b.Post("inputPageMode", "Read", "txtCallId", id.ToString(), "btnDownloadSummary", "Download summary");
			Assert.Contains("VPN drops", summary);
			Assert.Contains("The VPN drops every ten minutes", summary);
			Assert.Contains("Router firmware updated", summary);
		}

		[Fact]
		public void TicketNumberInTheJumpBoxOpensTheTicket()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Badge reader broken", "The badge reader at the door is broken");
			// A second ticket is raised so the checks below can tell the jump box opened this
			// ticket and not a list of recent ones.
			Raise(b, "Another ticket", "Another ticket");
			b.Get(site.Url("panes/tickets/ticketPane.aspx?Mode=Read"));
			string script = b.Post("inputPageMode", "Read", "txtTicketNo", id.ToString(), "btnGetTicket", "Go to ticket");
			// The button answers with a script naming the tab page for this CallId.
			Assert.Contains("tabpane.aspx?tab_sel=Tickets&CallId=" + id, script);
			string list = DetailPane(b, script);
			Assert.Contains("Badge reader broken", list);
			// The detail frame holds only the ticket jumped to.
			Assert.DoesNotContain("Another ticket", list);
		}

		[Fact]
		public void ResponseChartIsAnImageOfTheTicketsNotes()
		{
			Browser b = site.SignIn();
			int id = Raise(b, "Slow screen", "The screen redraws slowly");
			AddNote(b, id, "Looking at it", "a.txt", Encoding.ASCII.GetBytes("a"));
			AddNote(b, id, "Driver replaced", "b.txt", Encoding.ASCII.GetBytes("b"));
			// After the second note, the note pane holds an img whose src ends with this ticket's
			// CallId.
			string src = Regex.Match(b.Page, "<img src=\"([^\"]*ResponseTimesSingleTT\\.aspx\\?CallId=" + id + ")\"").Groups[1].Value;
			byte[] png = b.GetBytes(new Uri(new Uri(b.Url), src).ToString());
			// A PNG starts with one byte followed by the letters PNG, and its height is stored
			// big-endian in bytes 20 to 23 of the IHDR header. Two notes of 30 pixels each give a
			// height of 60.
			Assert.Equal("PNG", Encoding.ASCII.GetString(png, 1, 3));
			// one bar of 30 pixels a note
			Assert.Equal(60, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
		}

		[Fact]
		public void PostedTicketIsListed()
		{
			// Adds the ticket through the sds_post_tt database function rather than a pane, then
			// looks for it among the new tickets.
			site.Sql("SELECT * FROM sds_post_tt(100, 0, 0, 0, '', 'Posted from the web form', 'Form detail', 'ref', '10.0.0.1', 'http://example.com/form')");
			Assert.Contains("Posted from the web form", List(site.SignIn(), "JOBS-NEW", "0", ""));
		}

		[Fact]
		public void FiltersSelectTicketsByStateAgeAndNoteText()
		{
			Browser b = site.SignIn();
			int old = Raise(b, "Old request", "An old request");
			int fresh = Raise(b, "Fresh request", "A fresh request");
			// Backdates the old ticket by 10 days in ttcall, so the 7-day filter must leave it
			// out.
			site.Sql("UPDATE ttcall SET creationts = now() - interval '10 days' WHERE call_id = " + old);
			// ESC moves the fresh ticket out of the new list and into the escalated one.
			Update(b, fresh, "Fresh request", "ESC");
			AddNote(b, old, "Needs a new fuser unit", "c.txt", Encoding.ASCII.GetBytes("c"));

			string week = List(b, "JOBS-ALL", "7", "");
			Assert.Equal("", Row(week, old));
			Assert.NotEqual("", Row(week, fresh));
			// a page lists 20 tickets: the keyword keeps the oldest ticket on it
			Assert.NotEqual("", Row(List(b, "JOBS-ALL", "31", "Old request"), old));
			Assert.Equal("", Row(List(b, "JOBS-NEW", "0", ""), fresh));
			Assert.NotEqual("", Row(List(b, "JOBS-ESC", "0", ""), fresh));
			// The text fuser appears only in the note on the old ticket, so finding that ticket
			// here shows the keyword search also reads note text. The fresh ticket has no such
			// note and stays out.
			string found = List(b, "JOBS-ACTIV", "0", "fuser");
			Assert.NotEqual("", Row(found, old));
			Assert.Equal("", Row(found, fresh));
		}

		[Fact]
		public void RowsAreColouredByStateAndJeopardy()
		{
			Browser b = site.SignIn();
			int late = Raise(b, "Late", "Past its target");
			int near = Raise(b, "Near", "Close to its target");
			int due = Raise(b, "Due", "Due in a week");
			int closed = Raise(b, "Done", "Closed");
			Update(b, closed, "Done", "CLOSED");
			// resolution targets of 60 minutes, 10 days and 8 days, warnings at 50 and 80 per cent, at 5 and 2 days
			site.Sql("UPDATE ttcall SET notify_unit = 'PERCENT', notify_a = 50, notify_b = 80, res_target = 60, creationts = now() - interval '70 minutes' WHERE call_id = " + late);
			// For the near ticket, 6 of 10 days have gone, which is 60 per cent: past the 50 per
			// cent warning and short of the 80 per cent one.
			site.Sql("UPDATE ttcall SET notify_unit = 'PERCENT', notify_a = 50, notify_b = 80, res_target = 14400, creationts = now() - interval '6 days' WHERE call_id = " + near);
			// For the due ticket, 1 hour of 8 days has gone, leaving nearly 8 days, more than
			// either warning of 5 or 2 days.
			site.Sql("UPDATE ttcall SET notify_unit = 'DAYS', notify_a = 5, notify_b = 2, res_target = 11520, creationts = now() - interval '1 hour' WHERE call_id = " + due);

			string page = List(b, "JOBS-ALL", "0", "");
			Assert.Contains("class=\"TtRowJ100\"", Row(page, late));
			// The near ticket is found by its detail keyword so that its row is on the listed
			// page, whatever other tickets the class has raised.
			Assert.Contains("class=\"TtRowJ90\"", Row(List(b, "JOBS-ALL", "0", "Close to its target"), near));
			Assert.Contains("class=\"TtRowJ80\"", Row(page, due));
			Assert.Contains("class=\"TtRowClosed\"", Row(page, closed));
		}
	}

	/// <summary>The Tickets tab with the trial run out.</summary>
	public class TicketRestrictedTests : IClassFixture<SiteFixture>
	{
		readonly SiteFixture site;

		public TicketRestrictedTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void TicketsTabOfARestrictedSessionGoesToRestrictedAccess()
		{
			Browser b = new Browser();
			// Loads the tab page first so the sign-in post has its login form.
			b.Get(site.TabPage);
			b.Post("txtUserName", "admin", "txtPassword", "admin", "btnLogin", "Sign in");
			// The pane path is resolved relative to the tab page, two levels up.
			b.Get(new Uri(new Uri(site.TabPage), "../../panes/tickets/ticketPane.aspx?Mode=Read").ToString());
			// The browser ends on the restricted-access page instead of the ticket pane.
			Assert.EndsWith("/panes/common/restrictedaccess.aspx", b.Url);
		}
	}
}
