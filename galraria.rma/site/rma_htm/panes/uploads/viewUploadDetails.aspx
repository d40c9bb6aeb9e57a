<%@ Page Language="C#" AutoEventWireup="true" EnableEventValidation="false" Inherits="galraria.rma.ViewUploadDetails" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Uploads") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmPermissions" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("Uploads-Permissions") %> <asp:Literal id="litRelease" runat="server"/></p>
<table width="100%">
<bt:BtListBoxPermissions id="lstPermissions" PanelItemType="TABLEROW" Legend="Uploads-Sites" DataParentMember="Organization" DataParentRelation="CLIENT_ID" DataParentGroupName="CLIENT_NAME" DataChildMemberAllowed="Allowed" DataChildMemberDenied="Denied" DataChildRelation="CLIENT_ID" DataChildText="SITE_NAME" DataChildValue="SITE_ID" runat="server"/>
</table>
<bt:BtCommandButton id="btnUpdate" Type="UPDATE" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UPDATECONFIRM" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" OnClick="btnAbort_Click" runat="server"/>
</form>
</body>
</html>
