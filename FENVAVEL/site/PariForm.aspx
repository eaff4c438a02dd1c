<%@ Page Language="C#" Inherits="FENVAVEL.PariForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="PackAndGoMainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server" />
</td>
<td valign="top">
  <h3><asp:Image id="m_imgPari" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <asp:Panel id="Panel1" runat="server">
    <asp:CheckBox id="m_chkMultiSite" runat="server" AutoPostBack="True" OnCheckedChanged="m_chkMultiSite_CheckedChanged" /><br />
    <asp:Label id="m_lblPari" runat="server" /> <asp:TextBox id="m_txtPari" runat="server" MaxLength="8" />
    <asp:RegularExpressionValidator id="m_PariValidation" runat="server" ControlToValidate="m_txtPari" ValidationExpression="[0-9a-fA-F]{8}" /><br />
    <asp:Label id="m_lblSari" runat="server" /> <asp:TextBox id="m_txtSari" runat="server" MaxLength="8" />
    <asp:RegularExpressionValidator id="m_SariValidation" runat="server" ControlToValidate="m_txtSari" ValidationExpression="[0-9a-fA-F]{8}" /><br />
    <asp:LinkButton id="m_cmdOK" runat="server" OnClick="m_cmdOK_Click" />
    <p><asp:Label id="m_lblError" runat="server" /></p>
  </asp:Panel>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
</td>
</tr></table>
</form>
</body>
</html>
