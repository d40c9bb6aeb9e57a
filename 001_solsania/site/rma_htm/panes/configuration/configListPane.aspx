<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ConfigListPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Config") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmConfigList" method="post" runat="server">
<p><a href="viewSystemPane.aspx?Mode=Read" target="detailFrame"><%= Translate("SystemParameters") %></a></p>
<bt:BtListOrganisations id="tvOrganisations" Header="Tier1" EnableViewState="false" runat="server"/>
<bt:BtListContracts id="tvContracts" Header="Contracts" EnableViewState="false" runat="server"/>
</form>
</body>
</html>
