<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewNoticePane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Notice") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmNotice" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("Notice") %></p>
<bt:BtTableRow id="rowNotice" runat="server">
<bt:BtTextBox id="txtNoticeId" PanelItemType="TableRow" Legend="Notice-Id" runat="server"/>
<bt:BtDropDownGeneric id="ddlNoticeType" PanelItemType="TableRow" Legend="Notice-Type" XmlDataSource="NoticeTypes.xml" SelectEntryText="false" runat="server"/>
<bt:BtTextBox id="txtMessage" PanelItemType="TableRow" Legend="Notice-Message" TextMode="MultiLine" Rows="6" Columns="50" runat="server"/>
</bt:BtTableRow>
<asp:Button id="btnConfirmInsert" CssClass="Button" OnClick="btnConfirmInsert_Click" runat="server"/>
<asp:Button id="btnConfirmUpdate" CssClass="Button" OnClick="btnConfirmUpdate_Click" runat="server"/>
<asp:HyperLink id="lnkUpdate" runat="server"/>
<a href="welcomePane.aspx?Mode=Read"><%= Translate("Welcome") %></a>
</form>
</body>
</html>
