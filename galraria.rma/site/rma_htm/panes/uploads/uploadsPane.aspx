<%@ Page Language="C#" AutoEventWireup="true" Inherits="galraria.rma.UploadsPane" %>
<%@ Register TagPrefix="bt" Namespace="solsania.components" Assembly="galraria.rma" %>
<html>
<head>
<title><%= Translate("Uploads") %></title>
<link rel="stylesheet" type="text/css" href="<%= SkinPath %>/skin.css">
</head>
<body>
<form id="frmUploads" method="post" runat="server">
<table width="100%"><tr><td valign="top" width="40%">
<bt:BtListSoftwareDownload id="treeSoftware" Classification="SOFTWARE" Header="Uploads-Software" runat="server"/>
<bt:BtListSoftwareDownload id="treeSoftwarePatches" Classification="SOFTWARE.PATCHES" Header="Uploads-SoftwarePatches" runat="server"/>
<bt:BtListSoftwareDownload id="treeSoftwareFactory" Classification="SOFTWARE.FACTORY" Header="Uploads-SoftwareFactory" runat="server"/>
<bt:BtListSoftwareDownload id="treeCorenetwork" Classification="CORENETWORK" Header="Uploads-Corenetwork" runat="server"/>
<bt:BtListSoftwareDownload id="treeWhitePaper" Classification="WHITE.PAPER" Header="Uploads-WhitePaper" runat="server"/>
<bt:BtListSoftwareDownload id="treeMarketingMaterial" Classification="MARKETING.MATERIAL" Header="Uploads-MarketingMaterial" runat="server"/>
<bt:BtListSoftwareDownload id="treeOperationalNote" Classification="OPERATIONAL.NOTE" Header="Uploads-OperationalNote" runat="server"/>
<bt:BtListSoftwareDownload id="treeDocumentation" Classification="DOCUMENTATION" Header="Uploads-Documentation" runat="server"/>
<bt:BtListSoftwareDownload id="treeTools" Classification="TOOLS" Header="Uploads-Tools" runat="server"/>
<bt:BtListSoftwareDownload id="treeTraining" Classification="TRAINING" Header="Uploads-Training" runat="server"/>
<bt:BtListSoftwareDownload id="treeWebDocument" Classification="WEB.DOCUMENT" Header="Uploads-WebDocument" runat="server"/>
<bt:BtListSoftwareDownload id="treeKpi" Classification="kpi" Header="Uploads-Kpi" runat="server"/>
</td><td valign="top">
<iframe name="viewUploadDetailsFrame" width="100%" height="600" frameborder="0"></iframe>
</td></tr></table>
</form>
</body>
</html>
