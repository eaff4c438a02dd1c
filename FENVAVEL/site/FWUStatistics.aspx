<%@ Page Language="C#" Inherits="FENVAVEL.FWUStatistics" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <iframe src="MainMenuForm.aspx" width="100%" height="320" frameborder="0"></iframe>
  <a href="HandsetFirmwareUpdateForm.aspx">Handsets</a><br />
  <a href="AddHandset.aspx">Add Handsets</a><br />
  <a href="ConfigureFWUForm.aspx">Configuration</a><br />
  <a href="DefineFirmwareImagesForm.aspx">Firmware Images</a><br />
  <a href="FWUStatistics.aspx">Statistics</a>
</td>
<td valign="top">
  <h3><asp:Label id="lblTitle" runat="server" /></h3>
  <p><asp:Label id="FWUServiceStatusLabel" runat="server" /></p>
  <p><asp:Label id="AutomaticUpdateStatusLabel" runat="server" /></p>
  <asp:Table id="fwuStatisticsTable" runat="server" />
</td>
</tr></table>
</form>
</body>
</html>
