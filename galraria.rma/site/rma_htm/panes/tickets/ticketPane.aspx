<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.TicketPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<%@ Register TagPrefix="bt" TagName="ShowTicket" Src="../common/BtTextBoxShowTicket.ascx" %>
<html>
<head>
<title><%= Translate("Tickets") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
<script language="JavaScript" type="text/JavaScript">
function MM_goToURL() { var i, args = MM_goToURL.arguments; document.MM_returnValue = false; for (i = 0; i < (args.length - 1); i += 2) eval(args[i] + ".location='" + args[i + 1] + "'"); }
</script>
</head>
<body>
<form id="frmTickets" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server">
<bt:BtTableRow runat="server">
<bt:BtDropDownGeneric id="ddlTicketFilter" PanelItemType="TableRow" Legend="StatusFilter" XmlDataSource="TicketFilter.xml" Qualifier="TT" SelectEntryText="false" EnableRegardless="TRUE" runat="server"/>
<bt:BtDropDownGeneric id="ddlDateFilter" PanelItemType="TableRow" Legend="DateFilter" XmlDataSource="DateFilter.xml" SelectEntryText="false" EnableRegardless="TRUE" runat="server"/>
<bt:BtTextBox id="txtKeyword" PanelItemType="TableRow" Legend="Keyword" EnableRegardless="TRUE" runat="server"/>
</bt:BtTableRow>
<asp:Button id="btnView" CssClass="Button" runat="server"/>
<bt:BtAddTTButton id="btnAddTT" runat="server"/>
<asp:TextBox id="txtTicketNo" Columns="6" runat="server"/> <asp:Button id="btnGetTicket" CssClass="Button" OnClick="btnGetTicket_Click" runat="server"/>
<bt:BtTicketGrid id="gridTickets" AllowPaging="true" PageSize="20" runat="server">
<Columns>
<bt:BtTicketStateColumn DataField="CALL_STATUS" HeaderText="Status"/>
<bt:BtTicketPriorityColumn DataField="CALL_PRIORITY" HeaderText="Priority"/>
<bt:BtTicketTypeColumn DataField="CALL_CLASS" HeaderText="Classification"/>
<bt:BtBoundColumn DataField="CALL_ID" HeaderText="TicketNo"/>
<bt:BtTicketAbstractColumn DataField="SHORT_DESCRIPTION" DataNavigateUrlField="CALL_ID" HeaderText="Summary"/>
<asp:TemplateColumn><ItemTemplate><bt:ShowTicket id="ticket" runat="server"/></ItemTemplate></asp:TemplateColumn>
<bt:BtTicketDateTimeColumn DataField="DATE_TIME_RAISED" HeaderText="Raised"/>
<bt:BtTicketAgeColumn DataField="TT_AGE" HeaderText="Age"/>
<bt:BtTicketJeopardyColumn DataField="JEOPARDY" HeaderText="Jeopardy"/>
<bt:BtTicketEditColumn DataNavigateUrlField="CALL_ID" Text="Edit"/>
</Columns>
</bt:BtTicketGrid>
</form>
</body>
</html>
