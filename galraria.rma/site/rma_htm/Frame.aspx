<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.Frame" %>
<html>
<head><title></title></head>
<body style="margin:0">
<iframe src="<%= Server.HtmlEncode(Source) %>" width="100%" height="100%" frameborder="0"></iframe>
</body>
</html>
