<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ReportTabCommon" %>
<%@ Register TagPrefix="cv" Namespace="CalsaVia.graphs" Assembly="CalsaVia" %>
<html>
<head><title><%= Translate("StaticGraph") %></title></head>
<body><cv:StaticImageGraphControl id="staticGraph" runat="server"/></body>
</html>
