<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewDownloadLogs" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Uploads-DownloadLog") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmDownloadLog" method="post" runat="server">
<p class="Header"><%= Translate("Uploads-DownloadLog") %></p>
<bt:BtDownloadLogGrid id="grdDownloadLog" runat="server">
<Columns>
<asp:BoundColumn DataField="DOWNLOAD_DATE" HeaderText="Date"/>
<asp:BoundColumn DataField="USERNAME" HeaderText="User"/>
<asp:BoundColumn DataField="CLIENT_NAME" HeaderText="Organisation"/>
<asp:BoundColumn DataField="SITE_NAME" HeaderText="Site"/>
<asp:BoundColumn DataField="RELEASE_STRING" HeaderText="Release"/>
<asp:BoundColumn DataField="FILE_NAME" HeaderText="File"/>
</Columns>
</bt:BtDownloadLogGrid>
</form>
</body>
</html>
