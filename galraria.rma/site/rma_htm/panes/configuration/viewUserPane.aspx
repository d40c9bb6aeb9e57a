<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewUserPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("User") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmViewUserPane" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="<%= Mode.HeaderCssClass() %>"><%= Translate("User") %></p>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtUserName" PanelItemType="TableRow" Legend="UserName" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBoxPassword id="txtPassword" PanelItemType="TableRow" Legend="Password" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtForenames" PanelItemType="TableRow" Legend="Forenames" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtLastName" PanelItemType="TableRow" Legend="LastName" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtEmail" PanelItemType="TableRow" Legend="Email" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownUserAuth id="ddlAccessLevel" PanelItemType="TableRow" Legend="AccessLevel" SelectEntryText="false" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownUserProfile id="ddlProfile" PanelItemType="TableRow" Legend="Profile" SelectEntryText="false" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownGeneric id="ddlAccessStatus" PanelItemType="TableRow" Legend="Status" XmlDataSource="RecordStatus.xml" SelectEntryText="false" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownTimeZones id="ddlTimeZone" PanelItemType="TableRow" Legend="TimeZone" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownLanguage id="ddlLanguage" PanelItemType="TableRow" Legend="Language" SelectEntryText="false" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtLivery" PanelItemType="TableRow" Legend="Livery" runat="server"/></bt:BtTableRow>
<asp:Label id="lblErrorMessage" CssClass="ErrorMessage" Visible="false" runat="server"/>
<div>
<bt:BtCommandButton id="btnInsert" Type="INSERT" OnClick="btnInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnUpdate" Type="UPDATE" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="INSERTCONFIRM" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UPDATECONFIRM" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" OnClick="btnAbort_Click" runat="server"/>
<% if (PageIsRead) { %><asp:Button id="btnGetTicketsWithOrganisation" CssClass="Button" Text="Tickets" OnClick="btnGetTicketsWithOrganisation_Click" runat="server"/><% } %>
<% if (PageIsRead) { %><asp:Button id="btnGetAssignedTicketsWithOrganisation" CssClass="Button" Text="Assigned tickets" OnClick="btnGetAssignedTicketsWithOrganisation_Click" runat="server"/><% } %>
</div>
</form>
</body>
</html>
