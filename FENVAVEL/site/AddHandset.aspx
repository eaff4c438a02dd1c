<%@ Page Language="C#" Inherits="FENVAVEL.AddHandset" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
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
  <asp:Label id="lblFrom" runat="server" /> <asp:TextBox id="txtFrom" runat="server" />
  <asp:RegularExpressionValidator id="validateFromNumber" runat="server" ControlToValidate="txtFrom" ValidationExpression="[0-9*#]*" /><br />
  <asp:Label id="lblTo" runat="server" /> <asp:TextBox id="txtTo" runat="server" />
  <asp:RegularExpressionValidator id="validateToNumber" runat="server" ControlToValidate="txtTo" ValidationExpression="[0-9*#]*" />
  <asp:Panel id="HandsetTypesList" runat="server" />
  <p><asp:LinkButton id="btnOk" runat="server" OnClick="btnOk_Click" /></p>
  <asp:Label id="txtError" runat="server" Visible="False" EnableViewState="False" ForeColor="Red" />
</td>
</tr></table>
</form>
</body>
</html>
