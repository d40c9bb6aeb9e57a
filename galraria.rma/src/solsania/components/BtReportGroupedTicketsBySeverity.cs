/*
 * Groups tickets by SEVERITY, using the groups listed in TicketPriority.xml. After base.OnInit it
 * sets the organisation, site and status lists to "ALL", so the control's Organisation, Customer
 * and status selections are not passed to the ticket query.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtReportGroupedTicketsBySeverity runat=server></{0}:BtReportGroupedTicketsBySeverity>")]
    public class BtReportGroupedTicketsBySeverity : BtReportGroupedTicketsBaseClass
	{
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ReportTitle = "Tickets by Priority/Severity " + StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString();
            ReportTitle += " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) + "]";
            ConfigFilePath = Utils.ConfigPath + System.IO.Path.DirectorySeparatorChar + "TicketPriority.xml";
            OrgList = "ALL";
            CustList = "ALL";
            GroupBy = "SEVERITY";
            StateList = "ALL";
        }
	}
}
