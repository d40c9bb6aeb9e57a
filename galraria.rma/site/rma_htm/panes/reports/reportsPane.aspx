<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ReportsPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Reports") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmReports" method="post" runat="server">
<table>
<tr><td><%= Translate("Report") %></td><td><asp:DropDownList id="ddlReport" runat="server"/></td></tr>
<tr><td><%= Translate("ReportStatusFilter") %></td><td><asp:DropDownList id="ddlFilter" runat="server"/></td></tr>
<tr><td><%= Translate("ReportDates") %></td><td><asp:TextBox id="txtStart" runat="server"/> - <asp:TextBox id="txtEnd" runat="server"/></td></tr>
<tr><td><%= Translate("ReportLetterhead") %></td><td><asp:CheckBox id="chkLetterhead" runat="server"/></td></tr>
<tr><td></td><td><asp:Button id="btnShow" CssClass="Button" OnClick="btnShow_Click" runat="server"/> <asp:Button id="btnPdf" CssClass="Button" OnClick="btnPdf_Click" runat="server"/> <a href="staticGraph.aspx"><%= Translate("StaticGraph") %></a></td></tr>
</table>
<asp:Label id="lblErrorMessage" CssClass="ErrorMessage" Visible="false" runat="server"/>
<bt:BtReportActiveTickets id="ActiveTickets" Visible="false" runat="server"/>
<bt:BtReportActiveTicketsBySupporter id="ActiveTicketsBySupporter" Visible="false" runat="server"/>
<bt:BtReportBillingBreakdown id="BillingBreakdown" Visible="false" runat="server"/>
<bt:BtReportGeneralTicketReport id="GeneralTicketReport" Visible="false" runat="server"/>
<bt:BtReportGroupedTicketsByCategory id="TicketsByCategory" Visible="false" runat="server"/>
<bt:BtReportGroupedTicketsBySeverity id="TicketsBySeverity" Visible="false" runat="server"/>
<bt:BtReportGroupedTicketsByStatus id="TicketsByStatus" Visible="false" runat="server"/>
<bt:BtReportGroupedTicketsByType id="TicketsByType" Visible="false" runat="server"/>
<bt:BtReportAccessLogReport id="AccessLog" Visible="false" runat="server"/>
<bt:BtAgentReport id="AgentReport" Visible="false" runat="server"/>
<table>
<bt:BtTeeChart id="AccumulativeSummary" ChartName="AccumulativeSummary" Period="Month" PanelItemType="TABLEROWWIDE" Width="400" Height="300" Visible="false" runat="server"/>
<bt:BtTeeChart id="AccumulativeSummaryTT" ChartName="AccumulativeSummaryTT" Period="Month" PanelItemType="TABLEROWWIDE" Width="400" Height="300" Visible="false" runat="server"/>
<bt:BtTeeChart id="AccumulativeSummaryRMA" ChartName="AccumulativeSummaryRMA" Period="Month" PanelItemType="TABLEROWWIDE" Width="400" Height="300" Visible="false" runat="server"/>
<bt:BtTeeChart id="AccumulativeSummaryFR" ChartName="AccumulativeSummaryFR" Period="Month" PanelItemType="TABLEROWWIDE" Width="400" Height="300" Visible="false" runat="server"/>
<bt:BtTeeChart id="GenericAssignedBySeverity" ChartName="GenericAssignedBySeverity" PanelItemType="TABLEROWWIDE" Width="400" Height="300" Visible="false" runat="server"/>
<bt:BtTeeChart id="GenericRaisedBySeverity" ChartName="GenericRaisedBySeverity" PanelItemType="TABLEROWWIDE" Width="400" Height="300" Visible="false" runat="server"/>
</table>
<bt:BtChartExportButton id="btnExport" runat="server"/>
</form>
</body>
</html>
