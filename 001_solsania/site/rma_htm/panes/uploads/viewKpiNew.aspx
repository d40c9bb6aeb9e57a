<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewKpiDetails" %>
<html>
<head>
<title><%= Translate("Uploads-Kpi") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmKpi" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<asp:Panel id="pnlDetails" runat="server">
<table>
<asp:Literal id="litDetails" runat="server"/>
</table>
</asp:Panel>
<asp:Panel id="pnlNew" runat="server">
<table>
<tr><td class="Legend"><%= Translate("Uploads-SITE_NAME") %></td><td><asp:DropDownList id="ddlSite" runat="server"/></td></tr>
<tr><td class="Legend"><%= Translate("Uploads-TOKEN") %></td><td><asp:TextBox id="txtToken" MaxLength="50" runat="server"/></td></tr>
</table>
<asp:Button id="btnConfirmInsert" CssClass="Button" OnClick="btnConfirmInsert_Click" runat="server"/>
</asp:Panel>
<asp:Label id="lblMessage" CssClass="ErrorMessage" runat="server"/>
</form>
</body>
</html>
