<%@ Page Language="C#" Inherits="FENVAVEL.DefineFirmwareImagesForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server" enctype="multipart/form-data">
<table width="100%"><tr>
<td valign="top" width="220">
  <iframe src="MainMenuForm.aspx" width="100%" height="320" frameborder="0"></iframe>
  <asp:Panel id="HandsetFWUMenu" runat="server">
    <a href="HandsetFirmwareUpdateForm.aspx">Handsets</a><br />
    <a href="AddHandset.aspx">Add Handsets</a><br />
    <a href="ConfigureFWUForm.aspx">Configuration</a><br />
    <a href="DefineFirmwareImagesForm.aspx">Firmware Images</a><br />
    <a href="FWUStatistics.aspx">Statistics</a>
  </asp:Panel>
</td>
<td valign="top">
  <h3><asp:Label id="lblTitle" runat="server" /></h3>
  <p><asp:Label id="FWUServiceStatusLabel" runat="server" /></p>
  <p><asp:Label id="lblHandsetType" runat="server" /> <asp:DropDownList id="ddlHandsetTypes" runat="server" AutoPostBack="True" />
    <asp:Label id="lblAssignedFirmware" runat="server" /></p>
  <p><asp:Label id="lblFirmwareFiles" runat="server" /> <asp:DropDownList id="ddlFirmwareFiles" runat="server" />
    <asp:LinkButton id="cmdAssign" runat="server" /> | <asp:LinkButton id="cmdRemove" runat="server" /></p>
  <p><asp:Label id="lblUpload" runat="server" /> <input type="file" id="fileFirmware" runat="server" />
    <asp:LinkButton id="cmdUpload" runat="server" /></p>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
</td>
</tr></table>
</form>
</body>
</html>
