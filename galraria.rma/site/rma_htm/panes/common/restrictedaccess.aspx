<%@ Page Language="C#" AutoEventWireup="true" Inherits="solsania.components.PageCommon" %>
<html>
<head><title><%= Translate("RestrictedAccess") %></title></head>
<body><p><%= Translate("RestrictedAccess") %></p></body>
</html>
