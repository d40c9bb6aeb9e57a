using System;
using System.Web.UI.WebControls;
using solsania.components;

namespace galraria.rma
{
	/// <summary>
	/// The Tickets tab's pane (panes/tickets/ticketPane.aspx): the trouble tickets the login may
	/// see, by status filter, date filter and keyword, or the one ticket of the CallId it was
	/// opened with; the new-ticket button and the jump-to-ticket box.
	/// </summary>
	public class TicketPane : TicketingTabCommon
	{
		protected BtTextBox txtKeyword;
		protected TextBox txtTicketNo;
		protected Button btnGetTicket;

		protected override bool PageLoad_Read()
		{
			base.PageLoad_Read();
			btnView.Text = Translate("View");
			btnGetTicket.Text = Translate("GetTicket");
			if (!IsPostBack)
			{
				ddlTicketFilter.TheSelectedValue = Request["TicketFilter"] != null ? Request["TicketFilter"] : "JOBS-ACTIV";
				ddlDateFilter.TheSelectedValue = "0";
			}
			// a ticket asked for by its number is listed whatever its state
			string filter = Mode.DbKeys.CallId != 0 ? "JOBS-ALL" : ddlTicketFilter.TheSelectedValue;
			int days = Utils.ToInt(ddlDateFilter.TheSelectedValue);
			DateTime none = new DateTime(1900, 1, 1);

			TicketDatabase db = new TicketDatabase();
			using (db)
			{
				db.OpenDatabase();
				// the organisation, customer, person (raised by) and owner of the tab page's address
				gridTickets.DataSource = db.GetTicketList(CurrentLogin, Mode.DbKeys.CallId, Mode.DbKeys.Owner, Mode.DbKeys.Person,
					Mode.DbKeys.Customer, Mode.DbKeys.Organisation, filter, "SORT-DATE",
					none, days > 0 ? DateTime.Now.AddDays(-days) : none, none, none, "", "", "", "", "", "TT,", txtKeyword.Text);
				gridTickets.DataBind();
				db.CloseDatabase();
			}
			return true;
		}
	}
}
