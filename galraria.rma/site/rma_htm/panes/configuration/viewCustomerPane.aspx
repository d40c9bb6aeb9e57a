<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewCustomerPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Customer") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmViewCustomerPane" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="<%= Mode.HeaderCssClass() %>"><%= Translate("Customer") %></p>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtSiteName" PanelItemType="TableRow" Legend="Name" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownGeneric id="ddlStatus" PanelItemType="TableRow" Legend="Status" XmlDataSource="RecordStatus.xml" SelectEntryText="false" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtAddress" PanelItemType="TableRow" Legend="Address" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtPostCode" PanelItemType="TableRow" Legend="PostCode" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtSwitchboard" PanelItemType="TableRow" Legend="Switchboard" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownUser id="ddlDefaultOwner" PanelItemType="TableRow" Legend="DefaultOwner" Instruction="SupportingOrgUsers" runat="server"/></bt:BtTableRow>
<asp:Label id="lblErrorMessage" CssClass="ErrorMessage" Visible="false" runat="server"/>
<div>
<bt:BtCommandButton id="btnInsert" Type="INSERT" OnClick="btnInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnUpdate" Type="UPDATE" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="INSERTCONFIRM" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UPDATECONFIRM" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" OnClick="btnAbort_Click" runat="server"/>
<% if (PageIsRead) { %><asp:Button id="btnGetTicketsWithOrganisation" CssClass="Button" Text="Tickets" OnClick="btnGetTicketsWithOrganisation_Click" runat="server"/><% } %>
</div>
</form>
</body>
</html>
