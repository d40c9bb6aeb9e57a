<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewTicketPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("AddNewTicket") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmNewTicket" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server">
<p class="<%= Mode.HeaderCssClass() %>"><%= Translate("AddNewTicket") %></p>
<asp:Label id="lblErrorMessage" CssClass="ErrorMessage" Visible="false" runat="server"/>
<bt:BtTableRow runat="server">
<bt:BtTextBox id="txtShortDescription" PanelItemType="TableRow" Legend="Summary" runat="server"/>
<bt:BtTextBox id="txtFullDescription" PanelItemType="TableRow" Legend="Detail" TextMode="MultiLine" Rows="6" runat="server"/>
<bt:BtDropDownGeneric id="ddlPriority" PanelItemType="TableRow" Legend="Priority" XmlDataSource="TicketPriority.xml" SelectEntryText="false" runat="server"/>
<bt:BtDropDownGeneric id="ddlClass" PanelItemType="TableRow" Legend="Classification" XmlDataSource="TicketClassification.xml" runat="server"/>
<bt:BtDropDownUser id="ddlOwner" PanelItemType="TableRow" Legend="Owner" Instruction="SupportingOrgUsers" DefaultValue="Owner" runat="server"/>
</bt:BtTableRow>
<bt:BtCommandButton id="btnConfirmInsert" Type="INSERTCONFIRM" CssClass="Button" OnClick="btnConfirmInsert_Click" runat="server"/>
</form>
</body>
</html>
