<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.DeleteRestoreNode" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Uploads") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmDeleteRestore" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("Uploads-DeleteRestore") %> <%= Server.HtmlEncode(Classification) %></p>
<table><tr><td class="Legend"><%= Translate("Uploads-RELEASE_STRING") %></td><td><asp:TextBox id="txtNode" runat="server"/></td></tr></table>
<bt:BtCommandButton id="btnConfirmDelete" Type="DELETECONFIRM" OnClick="btnConfirmDelete_Click" runat="server"/>
<bt:BtCommandButton id="btnRestore" Type="GENERAL" Text="Uploads-RestoreNode" OnClick="btnRestore_Click" runat="server"/>
<asp:Label id="lblMessage" runat="server"/>
</form>
</body>
</html>
