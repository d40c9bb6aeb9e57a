/*
 * Groups tickets by TYPE, using the groups listed in TicketType.xml. After base.OnInit it keeps
 * the control's Organisation and Customer values and the status list from GenerateStatusList, so
 * each group's query is narrowed the same way as the category report.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtReportGroupedTicketsByType runat=server></{0}:BtReportGroupedTicketsByType>")]
    public class BtReportGroupedTicketsByType : BtReportGroupedTicketsBaseClass
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ReportTitle = "Tickets by Type " + StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString();
            ReportTitle += " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) + "]";
            ConfigFilePath = Utils.ConfigPath + System.IO.Path.DirectorySeparatorChar + "TicketType.xml";
            OrgList = Organisation.ToString();
            CustList = Customer.ToString();
            GroupBy = "TYPE";
            StateList = GenerateStatusList();
        }
    }
}
