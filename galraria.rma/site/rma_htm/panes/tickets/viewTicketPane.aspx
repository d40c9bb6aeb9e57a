<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewTicketPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Ticket") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmTicket" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server">
<p class="<%= Mode.HeaderCssClass() %>"><%= Translate("Ticket") %> <%= Mode.DbKeys.CallId %></p>
<asp:Label id="lblErrorMessage" CssClass="ErrorMessage" Visible="false" runat="server"/>
<bt:BtTableRow runat="server">
<bt:BtTextBox id="txtCallId" PanelItemType="TableRow" Legend="TicketNo" ReadOnly="true" runat="server"/>
<bt:BtTextBox id="txtShortDescription" PanelItemType="TableRow" Legend="Summary" runat="server"/>
<bt:BtTextBox id="txtFullDescription" PanelItemType="TableRow" Legend="Detail" TextMode="MultiLine" Rows="6" runat="server"/>
<bt:BtDropDownGeneric id="ddlPriority" PanelItemType="TableRow" Legend="Priority" XmlDataSource="TicketPriority.xml" SelectEntryText="false" runat="server"/>
<bt:BtDropDownGeneric id="ddlClass" PanelItemType="TableRow" Legend="Classification" XmlDataSource="TicketClassification.xml" runat="server"/>
<bt:BtDropDownCallStatus id="ddlStatus" PanelItemType="TableRow" Legend="Status" XmlDataSource="TicketStatus.xml" SelectEntryText="false" runat="server"/>
<bt:BtDropDownUser id="ddlOwner" PanelItemType="TableRow" Legend="Owner" Instruction="SupportingOrgUsers" runat="server"/>
<bt:BtTextBox id="txtRaisedBy" PanelItemType="TableRow" Legend="RaisedBy" ReadOnly="true" runat="server"/>
<bt:BtTextBox id="txtSite" PanelItemType="TableRow" Legend="Site" ReadOnly="true" runat="server"/>
<bt:BtTextBox id="txtRaised" PanelItemType="TableRow" Legend="Raised" ReadOnly="true" runat="server"/>
<bt:BtTextBox id="txtModified" PanelItemType="TableRow" Legend="LastModified" ReadOnly="true" runat="server"/>
<bt:BtTableRowImage id="imgResponseTimes" Legend="ResponseTimes" PanelItemType="TableRow" runat="server"/>
</bt:BtTableRow>
<bt:BtCommandButton id="btnUpdate" Type="UPDATE" CssClass="Button" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UPDATECONFIRM" CssClass="Button" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" CssClass="Button" OnClick="btnAbort_Click" runat="server"/>
<% if (PageIsRead) { %>
<asp:Button id="btnDownloadSummary" CssClass="Button" Text="Download summary" OnClick="btnDownloadSummary_Click" runat="server"/>
<p class="Header"><%= Translate("Notes") %> <a href="viewJobNotePane.aspx?Mode=Insert&callid=<%= Mode.DbKeys.CallId %>"><%= Translate("AddNote") %></a></p>
<bt:BtJobNoteGrid id="grdNotes" runat="server">
<Columns>
<asp:TemplateColumn><ItemTemplate><bt:BtTextBoxJobNote id="jobNoteItem" runat="server"/></ItemTemplate></asp:TemplateColumn>
</Columns>
</bt:BtJobNoteGrid>
<p class="Header"><%= Translate("History") %></p>
<asp:DataGrid id="grdHistory" AutoGenerateColumns="false" CssClass="listTable" HeaderStyle-CssClass="listTableHeader" runat="server">
<Columns>
<asp:BoundColumn DataField="CHANGED_TS" HeaderText="Changed"/>
<asp:BoundColumn DataField="CHANGED_BY_NAME" HeaderText="By"/>
<asp:BoundColumn DataField="CALL_STATUS" HeaderText="Status"/>
<asp:BoundColumn DataField="CALL_PRIORITY" HeaderText="Priority"/>
<asp:BoundColumn DataField="SHORT_DESCRIPTION" HeaderText="Summary"/>
</Columns>
</asp:DataGrid>
<% } %>
</form>
</body>
</html>
