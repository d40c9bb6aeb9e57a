<%@ Page Language="C#" AutoEventWireup="true" Inherits="solsania.components.PageCommon" %>
<html>
<head>
<title><%= Translate("SessionEnded") %></title>
<script type="text/javascript">self.top.location = "<%= SkinPath %>/tabpane.aspx";</script>
</head>
<body><a href="<%= SkinPath %>/tabpane.aspx" target="_top"><%= Translate("SessionEnded") %></a></body>
</html>
