<%@ Page Language="C#" Inherits="FENVAVEL.ConfigureFWUForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="ConfigurationForm" runat="server">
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
  <p><asp:Label id="FWUServiceStatusLabel" runat="server" /></p>
  <asp:CheckBox id="chkPauseProcess" runat="server" AutoPostBack="True" OnCheckedChanged="OnCheckedChanged" />
  <div id="Div1" runat="server">
    <h4><asp:Label id="lblAutoFirmwareUpdate" runat="server" /></h4>
    <asp:CheckBox id="chkAutoUpdate" runat="server" AutoPostBack="True" OnCheckedChanged="OnAutoUpdate" /><br />
    <asp:Label id="lblAutoFirmwareUpdateWarning" runat="server" />
  </div>
  <div id="ConfigPanel" runat="server">
    <h4><asp:Label id="lblConfiguration" runat="server" /></h4>
    <table>
      <tr><td><asp:Label id="lblMaxSimUpdates" runat="server" /></td>
        <td><asp:TextBox id="txtNoUpdates" runat="server" /> <asp:Label id="lblNoUpdates" runat="server" />
          <asp:RegularExpressionValidator id="validateNoUpdates" runat="server" ControlToValidate="txtNoUpdates" ValidationExpression="\d*" Text="*" />
          <asp:RequiredFieldValidator id="defaultMaxUpdatesValidator" runat="server" ControlToValidate="txtNoUpdates" /></td></tr>
      <tr><td><asp:Label id="lblMaxRetries" runat="server" /></td>
        <td><asp:TextBox id="txtMaxRetries" runat="server" /> <asp:Label id="lblMaxNoRetries" runat="server" />
          <asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="txtMaxRetries" ValidationExpression="\d*" Text="*" /></td></tr>
      <tr><td><asp:Label id="lblRetryInterval" runat="server" /></td>
        <td><asp:TextBox id="txtRetryInterval" runat="server" /> <asp:Label id="lblRetryIntervalDisplay" runat="server" />
          <asp:RegularExpressionValidator id="RegularExpressionValidator2" runat="server" ControlToValidate="txtRetryInterval" ValidationExpression="\d*" Text="*" /></td></tr>
    </table>
    <h4><asp:Label id="lblActivePeriods" runat="server" /></h4>
    <asp:Table id="activePeriods" runat="server" />
    <p><asp:Label id="txtErrorActivePeriods" runat="server" Visible="False" EnableViewState="False" ForeColor="Red" />
      <asp:Label id="txtErrorOverlap" runat="server" Visible="False" EnableViewState="False" ForeColor="Red" />
      <asp:Label id="txtErrorConf" runat="server" Visible="False" EnableViewState="False" ForeColor="Red" /></p>
    <asp:LinkButton id="OK" runat="server" />
  </div>
</td>
</tr></table>
</form>
</body>
</html>
