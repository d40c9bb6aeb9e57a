<%@ Page Language="C#" AutoEventWireup="true" Inherits="solsania.components.PageCommon" %>
<html>
<head><title><%= Translate("BadPage") %></title></head>
<body><p class="ErrorMessage"><%= HttpUtility.HtmlEncode(Translate(Request["Msg"] ?? "")) %></p></body>
</html>
