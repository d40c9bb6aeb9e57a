<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewKpiDetails" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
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
<bt:BtCommandButton id="btnInsert" Type="INSERT" OnClick="btnInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="INSERTCONFIRM" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" OnClick="btnAbort_Click" runat="server"/>
</asp:Panel>
<asp:Label id="lblMessage" CssClass="ErrorMessage" runat="server"/>
</form>
</body>
</html>
