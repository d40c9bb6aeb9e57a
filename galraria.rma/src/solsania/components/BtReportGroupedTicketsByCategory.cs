/*
 * Groups tickets by CATEGORY, using the groups in TicketClassification.xml and the control's
 * organisation, site and status settings. After base.OnInit it sets every field the base sets,
 * with the same title text, grouping column and filter sources.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using galraria.rma;

namespace solsania.components
{
    [DefaultProperty("Text"), ToolboxData("<{0}:BtReportGroupedTicketsByCategory runat=server></{0}:BtReportGroupedTicketsByCategory>")]
    public class BtReportGroupedTicketsByCategory : BtReportGroupedTicketsBaseClass
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ReportTitle = "Tickets by Category " + StartDate.ToLongDateString() + " - " + EndDate.ToLongDateString();
            ReportTitle += " [" + BtDropDownGeneric.LabelFromXmlFile("ReportStatusFilter.xml", StatusFilter) + "]";
            ConfigFilePath = Utils.ConfigPath + System.IO.Path.DirectorySeparatorChar + "TicketClassification.xml";
            OrgList = Organisation.ToString();
            CustList = Customer.ToString();
            GroupBy = "CATEGORY";
            StateList = GenerateStatusList();
        }
    }
}
