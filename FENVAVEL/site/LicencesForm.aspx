<%@ Page Language="C#" Inherits="FENVAVEL.LicencesForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="MainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server" />
</td>
<td valign="top">
  <h3><asp:Image id="m_imgLicences" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
  <table>
    <tr><td><asp:Label id="m_lblNumLics" runat="server" /></td><td><asp:TextBox id="m_txtNumLics" runat="server" />
      <asp:RequiredFieldValidator id="m_RequiredNumLics" runat="server" ControlToValidate="m_txtNumLics" />
      <asp:RangeValidator id="m_RangeNumLics" runat="server" ControlToValidate="m_txtNumLics" Type="Integer" MinimumValue="0" MaximumValue="6000" /></td></tr>
    <tr><td><asp:Label id="m_lblLicString" runat="server" /></td><td><asp:TextBox id="m_txtLicString" runat="server" />
      <asp:RequiredFieldValidator id="m_RequiredLicString" runat="server" ControlToValidate="m_txtLicString" /></td></tr>
    <tr><td><asp:Label id="m_lblNumG729" runat="server" /></td><td><asp:TextBox id="m_txtNumG729" runat="server" />
      <asp:RangeValidator id="m_RangeNumG729" runat="server" ControlToValidate="m_txtNumG729" Type="Integer" MinimumValue="0" MaximumValue="6000" /></td></tr>
    <tr><td><asp:Label id="m_lblNum2ChnUpdate" runat="server" /></td><td><asp:TextBox id="m_txtNum2ChnUpdate" runat="server" />
      <asp:RangeValidator id="m_RangeNum2ChnUpdate" runat="server" ControlToValidate="m_txtNum2ChnUpdate" Type="Integer" MinimumValue="0" MaximumValue="1024" /></td></tr>
    <tr><td><asp:Label id="m_lblNumBranchOffices" runat="server" /></td><td><asp:TextBox id="m_txtNumBranchOffices" runat="server" />
      <asp:RangeValidator id="m_RangeNumBranchOffices" runat="server" ControlToValidate="m_txtNumBranchOffices" Type="Integer" MinimumValue="0" MaximumValue="255" /></td></tr>
    <tr><td><asp:Label id="m_lblNumMobLics" runat="server" /></td><td><asp:TextBox id="m_txtNumMobLics" runat="server" />
      <asp:RangeValidator id="m_RangeNumMobLics" runat="server" ControlToValidate="m_txtNumMobLics" Type="Integer" MinimumValue="0" MaximumValue="6000" /></td></tr>
    <tr><td><asp:Label id="m_lblNumMobLicString" runat="server" /></td><td><asp:TextBox id="m_txtMobLicString" runat="server" /></td></tr>
  </table>
  <asp:LinkButton id="m_cmdOK" runat="server" />
  <p><asp:Label id="m_lblError" runat="server" /></p>
</td>
</tr></table>
</form>
</body>
</html>
