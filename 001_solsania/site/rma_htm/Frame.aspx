<%@ Page Language="C#" %>
<html>
<head><title></title></head>
<body style="margin:0">
<iframe src="<%= Server.HtmlEncode(Request.QueryString["QS"]) %>" width="100%" height="100%" frameborder="0"></iframe>
</body>
</html>
