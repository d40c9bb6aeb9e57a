<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.ViewSystemPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("SystemParameters") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmViewSystemPane" method="post" runat="server">
<input type="hidden" id="inputPageMode" runat="server"/>
<p class="<%= Mode.HeaderCssClass() %>"><%= Translate("SystemParameters") %></p>
<bt:BtTableRow runat="server"><bt:BtTextBox id="DefaultLanguage" PanelItemType="TableRow" Legend="DefaultLanguage" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="ServerTimeZone" PanelItemType="TableRow" Legend="ServerTimeZone" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="DefaultTicketClass" PanelItemType="TableRow" Legend="DefaultTicketClass" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="DefaultTicketType" PanelItemType="TableRow" Legend="DefaultTicketType" runat="server"/></bt:BtTableRow>
<asp:Panel id="pnlGlobals" runat="server">
<bt:BtTableRow runat="server"><bt:BtTextBox id="AGENT_NAME" PanelItemType="TableRow" Legend="AgentName" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="SUPPORT_EMAIL" PanelItemType="TableRow" Legend="SupportEmail" runat="server"/></bt:BtTableRow>
<bt:BtTableRow runat="server"><bt:BtTextBox id="SUPPORT_PHONE" PanelItemType="TableRow" Legend="SupportPhone" runat="server"/></bt:BtTableRow>
</asp:Panel>
<asp:Label id="lblErrorMessage" CssClass="ErrorMessage" Visible="false" runat="server"/>
<div>
<bt:BtCommandButton id="btnUpdate" Type="UPDATE" OnClick="btnUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnConfirmUpdate" Type="UPDATECONFIRM" OnClick="btnConfirmUpdate_Click" runat="server"/>
<bt:BtCommandButton id="btnAbort" Type="ABORT" OnClick="btnAbort_Click" runat="server"/>
<bt:BtCommandButton id="btnFactoryReset" Type="GENERAL" Text="FactoryDefaults" OnClick="btnFactoryReset_Click" runat="server"/>
</div>
<p class="Header"><%= Translate("Licence") %></p>
<div id="licence"><%= LicenseDescription %></div>
<p><%= LicenseSummary %></p>
<p><%= Translate("LicenceKey") %> <asp:TextBox id="txtLicenceKey" runat="server"/>
<bt:BtCommandButton id="btnAddKey" Type="GENERAL" Text="AddLicenceKey" OnClick="btnAddKey_Click" runat="server"/></p>
<p class="Header"><%= Translate("Workflow") %></p>
<bt:BtDisplayJobStates id="jobStates" runat="server"/>
</form>
</body>
</html>
