<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewShipmentPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Shipment") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmShipment" method="post" enctype="multipart/form-data" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="Header"><%= Translate("Shipment") %></p>
<bt:BtTableRow runat="server"><bt:BtDropDownOrganisation id="ddlOrganisation" Instruction="CUSTOMERS" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtDropDownCustomer id="ddlCustomer" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtId" Legend="Shipment" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtPoId" Legend="PurchaseOrder" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtReference" Legend="Reference" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtStatus" Legend="Status" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="txtShipped" Legend="Shipped" runat="server"/></bt:BtTableRow>
<bt:BtCommandButton id="btnUpdate" Type="Update" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmInsert" Type="InsertConfirm" OnClick="btnConfirmInsert_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UpdateConfirm" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="Abort" OnClick="btnAbort_Click" runat="server"/>
<asp:Panel id="pnlElements" runat="server">
<p class="Header"><%= Translate("UploadSerialNumbers") %></p>
<bt:BtTableRow id="rowUpload" runat="server">
<bt:BtDropDownElement id="ddlElement" EnableRegardless="TRUE" runat="server"/>
<bt:BtDropDownProductCode id="ddlProductCode" EnableRegardless="TRUE" runat="server"/>
<bt:BtTextBox id="txtSerialNumbers" Legend="SerialNumbers" TextMode="MultiLine" Rows="4" EnableRegardless="TRUE" runat="server"/>
</bt:BtTableRow>
<input type="file" id="txtElementLoad" runat="server"/>
<bt:BtCommandButton id="btnUploadSerials" Type="General" Text="Upload" OnClick="btnUploadSerials_Click" runat="server"/>
<p class="Header"><%= Translate("PendingElements") %></p>
<bt:BtDataGrid id="grdPending" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtBoundColumn DataField="ELEMENT_NAME" HeaderText="Element"/>
<bt:BtBoundColumn DataField="PRODUCT_CODE" HeaderText="Product Code"/>
<bt:BtBoundColumn DataField="SERIAL_NUMBER" HeaderText="Serial"/>
<bt:BtBoundColumn DataField="IMIE" HeaderText="Imie"/>
<bt:BtBoundColumn DataField="STATUS" HeaderText="Status"/>
</Columns>
</bt:BtDataGrid>
<bt:BtCommandButton id="btnCommitPending" Type="General" Text="CommitPending" OnClick="btnCommitPending_Click" runat="server"/>
<p class="Header"><%= Translate("ShippedElements") %></p>
<bt:BtDataGrid id="grdShipped" AutoGenerateColumns="false" runat="server">
<Columns>
<bt:BtBoundColumn DataField="ELEMENT_NAME" HeaderText="Element"/>
<bt:BtBoundColumn DataField="PRODUCT_CODE" HeaderText="Product Code"/>
<bt:BtBoundColumn DataField="SERIAL_NUMBER" HeaderText="Serial"/>
<bt:BtBoundColumn DataField="IMIE" HeaderText="Imie"/>
<bt:BtBoundColumn DataField="COMMITTED_TS" HeaderText="Shipped"/>
</Columns>
</bt:BtDataGrid>
</asp:Panel>
</form>
</body>
</html>
