<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewElementContractPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("WarrantyContracts") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmElementContract" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("WarrantyContracts") %></p>
<bt:BtTableRow runat="server"><bt:BtDropDownOrganisation id="ddlOrganisation" Instruction="CUSTOMERS" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownElement id="ddlElement" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtContractName" Legend="ContractName" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownWaranteePeriod id="ddlWaranteePeriod" runat="server"/></bt:BtTableRow>
<bt:BtCommandButton id="btnInsert" Type="Insert" OnClick="btnInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnUpdate" Type="Update" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="InsertConfirm" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UpdateConfirm" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="Abort" OnClick="btnAbort_Click" runat="server"/>
<bt:BtDataGrid id="grdContracts" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtBoundColumn DataField="CLIENT_NAME" HeaderText="Tier1"/>
<bt:BtBoundColumn DataField="ELEMENT_NAME" HeaderText="Element"/>
<bt:BtHyperLinkColumn DataTextField="CONTRACT_NAME" DataNavigateUrlField="CONTRACT_ID" DataNavigateUrlFormatString="viewElementContractPane.aspx?Mode=Read&amp;contractId={0}" HeaderText="ContractName"/>
<bt:BtBoundColumn DataField="WARRANTEE_MONTHS" HeaderText="Months"/>
</Columns>
</bt:BtDataGrid>
</form>
</body>
</html>
