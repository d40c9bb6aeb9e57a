<%@ Page Language="C#" AutoEventWireup="true" Inherits="calsavia.forum.HelpPopup" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<%@ Register TagPrefix="forum" Namespace="calsavia.forum" Assembly="calsavia.forum" %>
<html>
<head>
<title><%= Translate("Help") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmHelpPopup" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<bt:BtTableRow id="rowForum" runat="server">
<bt:BtDropDownForum id="ddlForumId" PanelItemType="TableRow" EnableRegardless="TRUE" runat="server"/>
</bt:BtTableRow>
<asp:Button id="btnView" CssClass="Button" runat="server"/>
<table width="100%"><tr>
<td valign="top" width="40%"><forum:BtForumTree id="treeForum" Header="Forum" EnableViewState="false" runat="server"/></td>
<td valign="top"><iframe name="viewForumMessageFrame" class="TabFrame" frameborder="0"></iframe></td>
</tr></table>
</form>
</body>
</html>
