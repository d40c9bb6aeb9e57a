<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewProductCodePane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("ProductCodes") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmProductCode" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("ProductCodes") %></p>
<bt:BtTableRow id="rowProductCode" runat="server">
<bt:BtDropDownElement id="ddlElement" runat="server"/>
<bt:BtTextBox id="txtProductCode" Legend="Product Code" runat="server"/>
<bt:BtTextBox id="txtManufCode" Legend="ManufCode" runat="server"/>
<bt:BtDropDownProductCode id="ddlProductCode" EnableRegardless="TRUE" runat="server"/>
</bt:BtTableRow>
<bt:BtCommandButton id="btnInsert" Type="Insert" OnClick="btnInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnUpdate" Type="Update" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="InsertConfirm" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UpdateConfirm" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="Abort" OnClick="btnAbort_Click" runat="server"/>
<p class="Header"><%= Translate("Elements") %></p>
<bt:BtDataGrid id="grdElements" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtBoundColumn DataField="ELEMENT_ID" HeaderText="Id"/>
<bt:BtBoundColumn DataField="ELEMENT_NAME" HeaderText="Element"/>
</Columns>
</bt:BtDataGrid>
</form>
</body>
</html>
