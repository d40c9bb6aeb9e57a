<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.OrdersTabCommon" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Orders") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmOrders" method="post" runat="server">
<a href="viewPurchaseOrderPane.aspx?Mode=Insert"><%= Translate("NewPurchaseOrder") %></a>
<p class="Header"><%= Translate("OpenOrders") %></p>
<bt:BtPurchaseOrderGrid id="grdOpenOrders" Instruction="OPENORDERS" runat="server">
<Columns>
<bt:BtHyperLinkColumn DataTextField="PO_ID" DataNavigateUrlField="PO_ID" DataNavigateUrlFormatString="viewPurchaseOrderPane.aspx?Mode=Read&amp;id={0}" HeaderText="PurchaseOrder"/>
<bt:BtBoundColumn DataField="CLIENT_NAME" HeaderText="Tier1"/>
<bt:BtBoundColumn DataField="ITEMS" HeaderText="Items"/>
<bt:BtBoundColumn DataField="CREATED" HeaderText="Created"/>
<bt:BtBoundColumn DataField="LAST_MODIFIED" HeaderText="Modified"/>
</Columns>
</bt:BtPurchaseOrderGrid>
<p class="Header"><%= Translate("AllOrders") %></p>
<bt:BtPurchaseOrderGrid id="grdAllOrders" Instruction="ALLORDERS" runat="server">
<Columns>
<bt:BtHyperLinkColumn DataTextField="PO_ID" DataNavigateUrlField="PO_ID" DataNavigateUrlFormatString="viewPurchaseOrderPane.aspx?Mode=Read&amp;id={0}" HeaderText="PurchaseOrder"/>
<bt:BtBoundColumn DataField="CLIENT_NAME" HeaderText="Tier1"/>
<bt:BtBoundColumn DataField="STATUS" HeaderText="Status"/>
<bt:BtBoundColumn DataField="ITEMS" HeaderText="Items"/>
<bt:BtBoundColumn DataField="CREATED" HeaderText="Created"/>
<bt:BtBoundColumn DataField="LAST_MODIFIED" HeaderText="Modified"/>
</Columns>
</bt:BtPurchaseOrderGrid>
</form>
</body>
</html>
