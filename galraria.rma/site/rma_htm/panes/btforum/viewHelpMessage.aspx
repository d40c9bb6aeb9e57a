<%@ Page Language="C#" AutoEventWireup="true" Inherits="calsavia.forum.ViewHelpMessage" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Help") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmHelpMessage" method="post" runat="server">
<bt:BtTableRow id="rowMessage" runat="server">
<bt:BtTextBox id="txtSubject" PanelItemType="TableRow" Legend="Forum-Subject" ShowAsTextInReadMode="TRUE" runat="server"/>
<bt:BtTextBox id="txtMessage" PanelItemType="TableRow" Legend="Forum-Message" ShowAsTextInReadMode="TRUE" runat="server"/>
</bt:BtTableRow>
</form>
</body>
</html>
