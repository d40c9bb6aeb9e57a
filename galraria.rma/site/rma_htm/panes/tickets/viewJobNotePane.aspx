<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewJobNotePane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Note") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmNote" method="post" enctype="multipart/form-data" runat="server">
<input type="hidden" id="inputPageMode" runat="server">
<p class="<%= Mode.HeaderCssClass() %>"><%= Translate("Note") %> <a href="viewTicketPane.aspx?Mode=Read&callid=<%= Mode.DbKeys.CallId %>"><%= Translate("Ticket") %> <%= Mode.DbKeys.CallId %></a></p>
<bt:BtTableRow runat="server">
<bt:BtTextBox id="txtCallId" PanelItemType="TableRow" Legend="TicketNo" ReadOnly="true" runat="server"/>
<bt:BtTextBox id="txtNoticeId" PanelItemType="TableRow" Legend="NoteNo" ReadOnly="true" runat="server"/>
<bt:BtTextBox id="txtNoteText" PanelItemType="TableRow" Legend="NoteText" TextMode="MultiLine" Rows="6" runat="server"/>
</bt:BtTableRow>
<% if (!PageIsRead) { %><p><%= Translate("Attachment") %> <input type="file" id="fileAttachment" runat="server"></p><% } %>
<bt:BtCommandButton id="btnUpdateNote" Type="UPDATE" CssClass="Button" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsertNote" Type="INSERTCONFIRM" CssClass="Button" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdateNote" Type="UPDATECONFIRM" CssClass="Button" OnClick="btnConfirmUpdate_Click" runat="server"/>
<% if (!PageIsInsert) { %><asp:Button id="btnReturnToTicket" CssClass="Button" Text="Return to ticket" OnClick="btnReturnToTicket_Click" runat="server"/><% } %>
</form>
</body>
</html>
