<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.RmaPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("RMA") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
<script language="JavaScript" type="text/JavaScript">
function MM_goToURL() {
	var args = MM_goToURL.arguments;
	document.MM_returnValue = false;
	for (var i = 0; i < (args.length - 1); i += 2) eval(args[i] + ".location='" + args[i + 1] + "'");
}
</script>
</head>
<body>
<form id="frmRma" method="post" runat="server">
<p class="Header"><%= Translate("RMA") %></p>
<bt:BtAddRMAButton id="btnAddRma" runat="server"/>
<a href="viewProductCodePane.aspx?Mode=Insert"><%= Translate("ProductCodes") %></a>
<a href="viewElementContractPane.aspx?Mode=Insert"><%= Translate("WarrantyContracts") %></a>
<bt:BtDataGrid id="grdRma" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtHyperLinkColumn DataTextField="CALL_ID" DataNavigateUrlField="CALL_ID" DataNavigateUrlFormatString="../tickets/viewTicketPane_Rma.aspx?Mode=Read&amp;callid={0}" HeaderText="RmaNumber"/>
<bt:BtBoundColumn DataField="CLIENT_NAME" HeaderText="Tier1"/>
<bt:BtBoundColumn DataField="LOCATION_NAME" HeaderText="Tier2"/>
<bt:BtBoundColumn DataField="SHORT_DESCRIPTION" HeaderText="Summary"/>
<bt:BtBoundColumn DataField="CALL_STATUS" HeaderText="Status"/>
<bt:BtBoundColumn DataField="DATE_TIME_RAISED" HeaderText="Raised"/>
</Columns>
</bt:BtDataGrid>
</form>
</body>
</html>
