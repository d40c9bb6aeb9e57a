<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.TabPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title>Helpdesk</title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmTabPane" method="post" runat="server">
<asp:Panel id="pnlLogin" CssClass="LoginBox" runat="server">
<table>
<tr><td><%= Translate("UserName") %></td><td><asp:TextBox id="txtUserName" runat="server"/></td></tr>
<tr><td><%= Translate("Password") %></td><td><asp:TextBox id="txtPassword" TextMode="Password" runat="server"/></td></tr>
<tr><td></td><td><asp:CheckBox id="chkRemember" runat="server"/> <%= Translate("RememberMe") %></td></tr>
<tr><td></td><td><asp:Button id="btnLogin" CssClass="Button" OnClick="btnLogin_Click" runat="server"/></td></tr>
</table>
<asp:Label id="lblMessage" CssClass="ErrorMessage" runat="server"/>
</asp:Panel>
<asp:Panel id="pnlTabs" runat="server">
<div class="UserBar"><%= CurrentLogin.UserSummaryHtml %> <asp:Button id="btnLogout" CssClass="Button" OnClick="btnLogout_Click" runat="server"/></div>
<bt:TabSet id="tabSet" TabWidth="130" Overlap="8" Offset="8" TopPosition="40" Images="images" runat="server"/>
<iframe name="detailFrame" class="TabFrame" frameborder="0" src="<%= IframeSrc %>"></iframe>
</asp:Panel>
</form>
</body>
</html>
