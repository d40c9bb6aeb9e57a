<%@ Page Language="C#" AutoEventWireup="true" Inherits="calsavia.forum.ViewForumMessage" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Forum") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmForumMessage" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<bt:BtTableRow id="rowMessage" runat="server">
<bt:BtDropDownForum id="ddlForumId" PanelItemType="TableRow" runat="server"/>
<bt:BtDropDownForumMessage id="ddlForumMessageId" PanelItemType="TableRow" Legend="Forum-MessageId" runat="server"/>
<bt:BtTextBox id="txtAuthor" PanelItemType="TableRow" Legend="Forum-Author" runat="server"/>
<bt:BtTextBox id="txtDated" PanelItemType="TableRow" Legend="Forum-Dated" runat="server"/>
<bt:BtTextBox id="txtType" PanelItemType="TableRow" Legend="Forum-Type" runat="server"/>
<bt:BtTextBox id="txtSubject" PanelItemType="TableRow" Legend="Forum-Subject" runat="server"/>
<bt:BtTextBox id="txtMessage" PanelItemType="TableRow" Legend="Forum-Message" TextMode="MultiLine" Rows="10" Columns="50" runat="server"/>
</bt:BtTableRow>
<asp:Button id="btnConfirmInsert" CssClass="Button" OnClick="btnConfirmInsert_Click" runat="server"/>
<asp:Button id="btnConfirmUpdate" CssClass="Button" OnClick="btnConfirmUpdate_Click" runat="server"/>
<asp:HyperLink id="lnkReply" runat="server"/>
<asp:HyperLink id="lnkEdit" runat="server"/>
</form>
</body>
</html>
