<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewReleaseDetails" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Uploads") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmRelease" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<asp:Panel id="pnlDetails" runat="server">
<table>
<asp:Literal id="litDetails" runat="server"/>
</table>
<bt:BtTableRow runat="server"><bt:BtDropDownReleaseFileStatus id="ddlStatus" Legend="Uploads-STATUS" runat="server"/></bt:BtTableRow>
<bt:BtCommandButton id="btnDownload" Type="DOWNLOAD" OnClick="btnDownload_Click" runat="server"/>
<bt:BtCommandButton id="btnDownloadLog" Type="DOWNLOADLOG" OnClick="btnDownloadLog_Click" runat="server"/>
<bt:BtCommandButton id="btnUpdate" Type="UPDATE" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UPDATECONFIRM" OnClick="btnConfirmUpdate_Click" runat="server"/>
</asp:Panel>
<asp:Panel id="pnlNew" runat="server">
<table>
<tr><td class="Legend"><%= Translate("Uploads-RELEASE_STRING") %></td><td><asp:TextBox id="txtReleaseString" runat="server"/></td></tr>
<tr><td class="Legend"><%= Translate("Uploads-TITLE") %></td><td><asp:TextBox id="txtTitle" runat="server"/></td></tr>
<tr><td class="Legend"><%= Translate("Uploads-SUBJECT") %></td><td><asp:TextBox id="txtSubject" runat="server"/></td></tr>
<tr><td class="Legend"><%= Translate("Uploads-SUMMARY") %></td><td><asp:TextBox id="txtSummary" TextMode="MultiLine" runat="server"/></td></tr>
<%= SlotRows %>
</table>
<bt:BtCommandButton id="btnInsert" Type="INSERT" OnClick="btnInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="INSERTCONFIRM" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" OnClick="btnAbort_Click" runat="server"/>
<bt:BtCommandButton id="btnUploadTool" Type="UPLOAD" OnClick="btnUploadTool_Click" runat="server"/>
</asp:Panel>
<asp:Label id="lblMessage" CssClass="ErrorMessage" runat="server"/>
</form>
</body>
</html>
