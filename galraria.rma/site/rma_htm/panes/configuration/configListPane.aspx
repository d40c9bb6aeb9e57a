<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ConfigListPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Config") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
<script language="JavaScript" type="text/JavaScript">
// Chromium looks a link's target up from the tab page down and finds the tab's own detailFrame first: the tree's links open in this pane's detailFrame.
document.onclick = function (e) { for (var a = e.target; a; a = a.parentNode) if (a.target == "detailFrame") { parent.detailFrame.location = a.href; return false; } };
</script>
</head>
<body>
<form id="frmConfigList" method="post" runat="server">
<p><a href="viewSystemPane.aspx?Mode=Read" target="detailFrame"><%= Translate("SystemParameters") %></a></p>
<bt:BtListOrganisations id="tvOrganisations" Header="Tier1" EnableViewState="false" runat="server"/>
<bt:BtListContracts id="tvContracts" Header="Contracts" EnableViewState="false" runat="server"/>
</form>
</body>
</html>
