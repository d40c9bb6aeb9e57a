/*
 * Exercises the RMA, product code, warranty contract, purchase order and shipment panes by posting
 * their ASP.NET forms the way a browser does. Customers are inserted directly with fixed ids and
 * ON CONFLICT DO NOTHING, so each test uses its own id between 501 and 510. Each pane is opened
 * through Open, which signs in afresh. Buttons are pressed by posting field names, with
 * inputPageMode naming the pane's current mode. Ids of new records are scraped from the redirect
 * URL or from links in the rendered lists, then used to reopen and modify the same record.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>The RMA, Orders and Shipments tabs, signed in as the administrator.</summary>
	public class RmaTests : IClassFixture<SiteFixture>
	{
		readonly SiteFixture site;

		public RmaTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>Signs in and opens a pane (a path under rma_htm/panes/)</summary>
		Browser Open(string pane)
		{
			// A new browser means a new session each time. The pane replaces the sign-in page, and
			// the next Post reuses the pane's form state.
			Browser b = site.SignIn();
			b.Get(site.Url("panes/" + pane));
			return b;
		}

		/// <summary>A customer organisation with one site, both numbered id</summary>
		void Customer(int id, string name)
		{
			// Client and site share the same id, so one number serves as both organisation and
			// customer in the panes' query strings. ON CONFLICT DO NOTHING makes a repeated call
			// with the same id a no-op that keeps the first name.
			site.Sql("INSERT INTO client (client_id, agent_id, client_name) VALUES (" + id + ", 100, '" + name + "') ON CONFLICT DO NOTHING; "
				+ "INSERT INTO site (site_id, client_id, site_name) VALUES (" + id + ", " + id + ", '" + name + " site') ON CONFLICT DO NOTHING");
		}

		/// <summary>Raises an RMA for the customer's site as the New RMA button does; the browser is left on it</summary>
		Browser RaiseRma(int customer, string summary, out string callId)
		{
			Customer(customer, "Rma customer " + customer);
			// The query string preselects the organisation and site, so the insert form opens with
			// its key drop-downs set and Apply enabled.
			Browser b = Open("tickets/viewTicketPane_Rma.aspx?Mode=Insert&organisation=" + customer + "&customer=" + customer + "&person=1");
			b.Post("inputPageMode", "Insert", "ddlOrganisation", "" + customer, "ddlCustomer", "" + customer,
				"txtSummary", summary, "txtDetail", "Two units dead", "txtSerials", "", "txtCustRef", "R1", "btnConfirmInsert", "Apply");
			// After Apply the pane redirects to the new RMA, whose id is in the callid parameter.
			// If the URL has no such parameter, callId is empty.
			callId = Regex.Match(b.Url, "callid=([0-9]+)").Groups[1].Value;
			return b;
		}

		[Fact]
		public void RmaIsRaisedListedAndUpdated()
		{
			string callId;
			Browser b = RaiseRma(501, "Handsets to return", out callId);
			Assert.NotEqual("", callId);
			Assert.Contains("value=\"Handsets to return\"", b.Page);
			// The RMA list links the id to itself and shows organisation, site name and summary in
			// the adjacent cells.
			Assert.Contains("callid=" + callId + "\">" + callId + "</a></td><td>Rma customer 501</td><td>Rma customer 501 site</td><td>Handsets to return</td>",
				Open("rma/rmaPane.aspx?Mode=Read").Page);

			// Modify switches the pane to Update mode, which shows btnConfirmUpdate; the next post
			// must then send inputPageMode Update.
			b.Post("inputPageMode", "Read", "txtCallId", callId, "btnUpdate", "Modify");
			Assert.Contains("name=\"btnConfirmUpdate\"", b.Page);
			b.Post("inputPageMode", "Update", "txtCallId", callId, "ddlOrganisation", "501", "ddlCustomer", "501",
				"txtSummary", "Handsets returned", "txtDetail", "Two units dead", "txtSerials", "", "txtCustRef", "R2", "btnConfirmUpdate", "Apply");
			// The RMA is reopened in Read mode on a new session, so the checked values come from
			// the database, not from the posted form.
			string page = Open("tickets/viewTicketPane_Rma.aspx?Mode=Read&callid=" + callId).Page;
			Assert.Contains("value=\"Handsets returned\"", page);
			Assert.Contains("value=\"R2\"", page);
		}

		[Fact]
		public void RmaWithoutItsSiteCannotBeApplied()
		{
			// KeysSatisfied reads the key drop-downs of the pane's rows
			Customer(509, "Siteless customer");
			// Matches the Apply button only when it carries a disabled attribute.
			string disabled = "<input type=\"submit\" name=\"btnConfirmInsert\"[^>]* disabled=";
			// With the organisation alone no site is chosen, so Apply stays disabled. Adding
			// customer=509, the site with the same id, enables it.
			Assert.Matches(disabled, Open("tickets/viewTicketPane_Rma.aspx?Mode=Insert&organisation=509").Page);
			Assert.DoesNotMatch(disabled, Open("tickets/viewTicketPane_Rma.aspx?Mode=Insert&organisation=509&customer=509").Page);
		}

		[Fact]
		public void SerialFileBecomesPendingElementsThatAreCorrectedAndCommitted()
		{
			string callId;
			Browser b = RaiseRma(502, "Serials to return", out callId);
			// lines of five characters or less are skipped; "serial,imei" gives both
			byte[] file = Encoding.ASCII.GetBytes("SN-0001\r\nABCDE\r\nSN-0002,350000000000001\r\n\r\nSN-0003\r\n");
			// The upload is posted as multipart form data with the RMA's id, element 1 and product
			// code 0. txtSerialNumbers is empty, so only the file supplies serials.
			b.PostFile("txtElementLoad", "serials.txt", file, "inputPageMode", "Read", "txtCallId", callId, "ddlElement", "1", "ddlProductCode", "0",
				"txtSerialNumbers", "", "btnUploadSerials", "Upload");
			// The pending grid is cut from its id to its first </table>, so the matches cannot
			// pick up rows of other grids.
			string pending = b.Page.Substring(b.Page.IndexOf("id=\"grdPending\""));
			pending = pending.Substring(0, pending.IndexOf("</table>"));
			// Each match captures the generated name of a row's serial text box, which the correct
			// step must post back, and the next cell's value. The status cell must read NEW.
			MatchCollection rows = Regex.Matches(pending, "name=\"([^\"]*txtPendingSerial)\"[^>]*/></td><td>([^<]*)</td><td>NEW</td>");
			Assert.Equal(3, rows.Count);
			Assert.DoesNotContain("ABCDE", pending);
			Assert.Contains("value=\"SN-0002\"", pending);
			// The three rows are SN-0001, SN-0002 and SN-0003; for SN-0002 the cell after the
			// serial holds the value written after the comma.
			Assert.Equal("350000000000001", rows[1].Groups[2].Value);

			// Every pending box is posted back under its scraped name, with only the second
			// changed. Correct rewrites the pending serials without committing them.
			b.Post("inputPageMode", "Read", "txtCallId", callId, rows[0].Groups[1].Value, "SN-0001", rows[1].Groups[1].Value, "SN-0002-FIXED",
				rows[2].Groups[1].Value, "SN-0003", "btnCorrectPending", "Correct");
			Assert.Contains("value=\"SN-0002-FIXED\"", b.Page);
			// Commit moves the pending rows into the elements grid; afterwards no pending text box
			// is left on the page.
			b.Post("inputPageMode", "Read", "txtCallId", callId, "btnCommitPending", "Commit");
			string committed = b.Page.Substring(b.Page.IndexOf("id=\"grdElements\""));
			Assert.DoesNotContain("txtPendingSerial", b.Page);
			// Committed rows show the element name Handset for element 1, an empty product cell
			// for code 0, the serial and, for the corrected one, its second value.
			foreach (string serial in new[] { "SN-0001", "SN-0002-FIXED</td><td>350000000000001", "SN-0003" })
				Assert.Contains("<td>Handset</td><td>&nbsp;</td><td>" + serial + "</td>", committed);
		}

		[Fact]
		public void UploadWithNoFileAddsNothing()
		{
			string callId;
			Browser b = RaiseRma(503, "Nothing to upload", out callId);
			// the form's file field as a browser posts it when no file is chosen
			b.PostFile("txtElementLoad", "", new byte[0], "inputPageMode", "Read", "txtCallId", callId, "ddlElement", "1", "ddlProductCode", "0",
				"txtSerialNumbers", "SN-TYPED", "btnUploadSerials", "Upload");
			// The RMA is still shown, and no pending row was made, not even for the serial typed
			// into txtSerialNumbers.
			Assert.Contains("value=\"Nothing to upload\"", b.Page);
			Assert.DoesNotContain("txtPendingSerial", b.Page);
		}

		[Fact]
		public void ProductCodeAndWarrantyContractAreCreatedAndOffered()
		{
			Browser b = Open("rma/viewProductCodePane.aspx?Mode=Insert");
			// Element 2 is listed as Base station. The new code's option text joins the element
			// name, product code and manufacturer code.
			b.Post("inputPageMode", "Insert", "ddlElement", "2", "txtProductCode", "BS-200", "txtManufCode", "MF9", "btnConfirmInsert", "Apply");
			Assert.Matches("<option[^>]*value=\"[0-9]+\">Base station-BS-200 MF9</option>", b.Page);

			Customer(504, "Warranty customer");
			b = Open("rma/viewElementContractPane.aspx?Mode=Insert");
			// The contract form offers the customer just inserted, keyed by its client id.
			Assert.Contains("<option value=\"504\">Warranty customer</option>", b.Page);
			b.Post("inputPageMode", "Insert", "ddlOrganisation", "504", "ddlElement", "2", "txtContractName", "Base station cover",
				"ddlWaranteePeriod", "18", "btnConfirmInsert", "Apply");
			// The chosen warranty period, 18, is the row's last cell, and the contract name is a
			// link.
			Assert.Matches("<td>Warranty customer</td><td>Base station</td><td><a [^>]*>Base station cover</a></td><td>18</td>", b.Page);
		}

		[Fact]
		public void ProductCodeAndWarrantyContractAreUpdated()
		{
			// The code is inserted straight into the table, so its id is not known; it is scraped
			// from the drop-down option's value.
			site.Sql("INSERT INTO productcode (element_id, product_code, manuf_code) VALUES (1, 'HS-300', 'MF1')");
			Browser b = Open("rma/viewProductCodePane.aspx?Mode=Read");
			string code = Regex.Match(b.Page, "value=\"([0-9]+)\">Handset-HS-300 MF1<").Groups[1].Value;
			// Choosing the code and pressing Modify loads it into the edit fields.
			b.Post("inputPageMode", "Read", "ddlProductCode", code, "btnUpdate", "Modify");
			Assert.Contains("value=\"HS-300\"", b.Page);
			// The update changes the element to 2 and the code. The drop-down must still carry the
			// same id, now shown as Base station-BS-310.
			b.Post("inputPageMode", "Update", "ddlElement", "2", "txtProductCode", "BS-310", "txtManufCode", "MF1", "ddlProductCode", code, "btnConfirmUpdate", "Apply");
			Assert.Contains("value=\"" + code + "\">Base station-BS-310 MF1<", Open("rma/viewProductCodePane.aspx?Mode=Read").Page);

			Customer(510, "Cover customer");
			// organisation=510 preselects the customer on the insert form.
			b = Open("rma/viewElementContractPane.aspx?Mode=Insert&organisation=510");
			b.Post("inputPageMode", "Insert", "ddlOrganisation", "510", "ddlElement", "1", "txtContractName", "Handset cover", "ddlWaranteePeriod", "6", "btnConfirmInsert", "Apply");
			// The new contract's id comes from its link in the list returned after Apply.
			string contract = Regex.Match(b.Page, "contractId=([0-9]+)\">Handset cover<").Groups[1].Value;
			b = Open("rma/viewElementContractPane.aspx?Mode=Read&contractId=" + contract);
			// The Read pane was opened with contractId, so Modify is posted without an id field.
			b.Post("inputPageMode", "Read", "btnUpdate", "Modify");
			Assert.Contains("value=\"Handset cover\"", b.Page);
			b.Post("inputPageMode", "Update", "ddlOrganisation", "510", "ddlElement", "1", "txtContractName", "Handset cover plus", "ddlWaranteePeriod", "24", "btnConfirmUpdate", "Apply");
			string page = Open("rma/viewElementContractPane.aspx?Mode=Read&contractId=" + contract).Page;
			Assert.Contains("value=\"Handset cover plus\"", page);
			// The warranty drop-down comes back with 24 selected.
			Assert.Contains("<option selected=\"selected\" value=\"24\">", page);
		}

		[Fact]
		public void PurchaseOrderIsCreatedUpdatedAndListed()
		{
			Customer(505, "Ordering customer");
			Customer(506, "Other customer");
			Browser b = Open("orders/viewPurchaseOrderPane.aspx?Mode=Insert");
			b.Post("inputPageMode", "Insert", "ddlOrganisation", "505", "btnConfirmInsert", "Apply");
			// The markup before grdAllOrders holds the first list, where the new order's link is
			// looked for.
			string open = b.Page.Substring(0, b.Page.IndexOf("id=\"grdAllOrders\""));
			string po = Regex.Match(open, "id=([0-9]+)\">[0-9]+</a></td><td>Ordering customer</td>").Groups[1].Value;
			Assert.NotEqual("", po);

			b = Open("orders/viewPurchaseOrderPane.aspx?Mode=Read&id=" + po);
			b.Post("inputPageMode", "Read", "txtId", po, "btnUpdate", "Modify");
			// Moves the order to customer 506.
			b.Post("inputPageMode", "Update", "txtId", po, "ddlOrganisation", "506", "btnConfirmUpdate", "Apply");
			string orders = Open("orders/ordersPane.aspx?Mode=Read").Page;
			string row = "id=" + po + "\">" + po + "</a></td><td>Other customer</td>";
			// The updated row must appear both before and after the all-orders grid's id on the
			// orders pane.
			Assert.Contains(row, orders.Substring(0, orders.IndexOf("id=\"grdAllOrders\"")));
			Assert.Contains(row, orders.Substring(orders.IndexOf("id=\"grdAllOrders\"")));

			// a shipment against the order is one of its items
			Customer(507, "Shipping customer");
			b = Open("shipments/viewShipmentPane.aspx?Mode=Insert&organisation=507&customer=507");
			// txtPoId ties the shipment to the order, and ITEM-1 is its reference.
			b.Post("inputPageMode", "Insert", "ddlOrganisation", "507", "ddlCustomer", "507", "txtPoId", po, "txtReference", "ITEM-1", "btnConfirmInsert", "Apply");
			// The order's page then lists the shipment's site and reference.
			Assert.Contains("<td>Shipping customer site</td><td>ITEM-1</td>", Open("orders/viewPurchaseOrderPane.aspx?Mode=Read&id=" + po).Page);
		}

		[Fact]
		public void ShipmentSerialsAreUploadedCommittedAndShipped()
		{
			Customer(508, "Shipment customer");
			Browser b = Open("shipments/viewShipmentPane.aspx?Mode=Insert&organisation=508&customer=508");
			// An empty txtPoId posts a shipment tied to no order.
			b.Post("inputPageMode", "Insert", "ddlOrganisation", "508", "ddlCustomer", "508", "txtPoId", "", "txtReference", "SHIP-1", "btnConfirmInsert", "Apply");
			// The id is read from the URL the insert redirects to; [?&] keeps the match from
			// starting inside another parameter's name.
			string shipment = Regex.Match(b.Url, "[?&]id=([0-9]+)").Groups[1].Value;
			Assert.NotEqual("", shipment);

			// This file uses LF line endings, unlike the CRLF of the RMA upload; each line has a
			// serial, then a second value after the comma.
			b.PostFile("txtElementLoad", "shipped.txt", Encoding.ASCII.GetBytes("IMEI-0001,35001\nIMEI-0002,35002\n"), "inputPageMode", "Read",
				"txtId", shipment, "ddlElement", "1", "ddlProductCode", "0", "txtSerialNumbers", "", "btnUploadSerials", "Upload");
			Assert.Contains("<td>IMEI-0002</td><td>35002</td><td>NEW</td>", b.Page);
			// Commit moves the two pending rows into the shipped grid.
			b.Post("inputPageMode", "Read", "txtId", shipment, "btnCommitPending", "Commit");
			string shipped = b.Page.Substring(b.Page.IndexOf("id=\"grdShipped\""));
			Assert.Contains("<td>IMEI-0001</td><td>35001</td>", shipped);
			Assert.Contains("<td>IMEI-0002</td><td>35002</td>", shipped);

			string list = Open("shipments/shipmentsPane.aspx?Mode=Read").Page;
			// The expected row is pink and holds the id link, customer, site, 0, the reference,
			// and 2 after two serials were committed. The pattern escapes the ? of the link and
			// allows whitespace before the first cell.
			Assert.Matches("style=\"background-color:Pink;\">\\s*<td><a href=\"viewShipmentPane.aspx\\?Mode=Read&amp;id=" + shipment + "\">" + shipment
				+ "</a></td><td>Shipment customer</td><td>Shipment customer site</td><td>0</td><td>SHIP-1</td><td>2</td>", list);
			// A second table lists the commit: shipment id, SHIPMENT, COMMITTED and 2.
			Assert.Contains("<td>" + shipment + "</td><td>SHIPMENT</td><td>COMMITTED</td><td>2</td>", list);
		}
	}
}
