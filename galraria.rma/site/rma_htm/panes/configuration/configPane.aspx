<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ConfigPane" %>
<html>
<head>
<title><%= Translate("Config") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<iframe name="listFrame" class="ListFrame" frameborder="0" width="35%" height="100%" src="configListPane.aspx?Mode=Read"></iframe>
<iframe name="detailFrame" class="DetailFrame" frameborder="0" width="63%" height="100%" src="viewSystemPane.aspx?Mode=Read"></iframe>
</body>
</html>
