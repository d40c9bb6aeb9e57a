<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewPurchaseOrderPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("PurchaseOrder") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmPurchaseOrder" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("PurchaseOrder") %></p>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtId" Legend="PurchaseOrder" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownOrganisation id="ddlOrganisation" Instruction="CUSTOMERS" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtStatus" Legend="Status" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtCreated" Legend="Created" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtModified" Legend="Modified" runat="server"/></bt:BtTableRow>
<bt:BtCommandButton id="btnUpdate" Type="Update" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="InsertConfirm" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UpdateConfirm" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="Abort" OnClick="btnAbort_Click" runat="server"/>
<p class="Header"><%= Translate("Items") %></p>
<bt:BtDataGrid id="grdItems" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtHyperLinkColumn DataTextField="SHIPMENT_ID" DataNavigateUrlField="SHIPMENT_ID" DataNavigateUrlFormatString="../shipments/viewShipmentPane.aspx?Mode=Read&amp;id={0}" HeaderText="Shipment"/>
<bt:BtBoundColumn DataField="SITE_NAME" HeaderText="Tier2"/>
<bt:BtBoundColumn DataField="REFERENCE" HeaderText="Reference"/>
<bt:BtBoundColumn DataField="STATUS" HeaderText="Status"/>
</Columns>
</bt:BtDataGrid>
</form>
</body>
</html>
