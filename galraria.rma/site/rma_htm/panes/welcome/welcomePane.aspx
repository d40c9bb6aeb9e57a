<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.WelcomePane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Welcome") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmWelcome" method="post" runat="server">
<p class="Header"><%= CurrentLogin.UserSummaryHtml %></p>
<p><a href="<%= UserProfileUrl %>"><%= Translate("UserProfile") %></a></p>
<bt:BtNoticesGrid id="grdNotices" runat="server">
<Columns>
<asp:TemplateColumn><ItemTemplate><bt:BtTextBoxNotice id="noticeItem" runat="server"/></ItemTemplate></asp:TemplateColumn>
</Columns>
</bt:BtNoticesGrid>
<p><a href="<%= AddBroadcastMessageUrl %>"><%= Translate("Notes-Add") %></a> <bt:BtPopupHelpButton id="btnHelp" WithPanel="FALSE" runat="server"/></p>
</form>
</body>
</html>
