<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ShipmentsPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Shipments") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmShipments" method="post" runat="server">
<a href="viewShipmentPane.aspx?Mode=Insert"><%= Translate("NewShipment") %></a>
<p class="Header"><%= Translate("Shipments") %></p>
<bt:BtShipmentGrid id="grdShipments" runat="server">
<Columns>
<bt:BtHyperLinkColumn DataTextField="SHIPMENT_ID" DataNavigateUrlField="SHIPMENT_ID" DataNavigateUrlFormatString="viewShipmentPane.aspx?Mode=Read&amp;id={0}" HeaderText="Shipment"/>
<bt:BtBoundColumn DataField="CLIENT_NAME" HeaderText="Tier1"/>
<bt:BtBoundColumn DataField="SITE_NAME" HeaderText="Tier2"/>
<bt:BtBoundColumn DataField="PO_ID" HeaderText="PurchaseOrder"/>
<bt:BtBoundColumn DataField="REFERENCE" HeaderText="Reference"/>
<bt:BtBoundColumn DataField="STATUS" HeaderText="Status"/>
<bt:BtBoundColumn DataField="SHIPPED_DATE" HeaderText="Shipped"/>
</Columns>
</bt:BtShipmentGrid>
<p class="Header"><%= Translate("Uploads") %></p>
<bt:BtDataGrid id="grdUploads" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtBoundColumn DataField="UPLOAD_ID" HeaderText="Upload"/>
<bt:BtBoundColumn DataField="SHIPMENT_ID" HeaderText="Shipment"/>
<bt:BtBoundColumn DataField="TYPE" HeaderText="Type"/>
<bt:BtBoundColumn DataField="STATUS" HeaderText="Status"/>
<bt:BtBoundColumn DataField="ELEMENTS" HeaderText="Elements"/>
<bt:BtBoundColumn DataField="CREATED" HeaderText="Created"/>
</Columns>
</bt:BtDataGrid>
</form>
</body>
</html>
