/*
 * Groups tickets by STATUS, using the groups listed in TicketStatus.xml. After base.OnInit it sets
 * the organisation, site and status lists to "ALL", so the control's own selections do not narrow
 * the ticket query for any group.
 */
using System;
using System.ComponentModel;
using System.Web.UI;

using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtReportGroupedTicketsByStatus runat=server></{0}:BtReportGroupedTicketsByStatus>")]
    public class BtReportGroupedTicketsByStatus : BtReportGroupedTicketsBaseClass
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ReportTitle = "Tickets by Status " + StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString();
            ReportTitle += " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) + "]";
            ConfigFilePath = Utils.ConfigPath + System.IO.Path.DirectorySeparatorChar + "TicketStatus.xml";
            OrgList = "ALL";
            CustList = "ALL";
            GroupBy = "STATUS";
            StateList = "ALL";
        }
    }
}
