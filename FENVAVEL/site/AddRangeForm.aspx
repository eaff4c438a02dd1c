<%@ Page Language="C#" Inherits="FENVAVEL.AddRangeForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server" enctype="multipart/form-data">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="MainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server" />
</td>
<td valign="top">
  <h3><asp:Image id="m_imgAddRange" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
  <asp:Label id="m_lblFrom" runat="server" /> <asp:TextBox id="m_txtFrom" runat="server" />
  <asp:RegularExpressionValidator id="m_ValidateFrom" runat="server" ControlToValidate="m_txtFrom" ValidationExpression="[0-9*#]*" /><br />
  <asp:Label id="m_lblTo" runat="server" /> <asp:TextBox id="m_txtTo" runat="server" />
  <asp:RegularExpressionValidator id="m_ValidateTo" runat="server" ControlToValidate="m_txtTo" ValidationExpression="[0-9*#]*" /><br />
  <asp:LinkButton id="m_cmdOK" runat="server" />
  <p><asp:Label id="m_lblImport" runat="server" /> <input type="file" id="importFile" runat="server" /> <asp:LinkButton id="m_cmdImport" runat="server" /></p>
  <p><asp:Label id="m_txtError" runat="server" /></p>
  <p><asp:Label id="m_lblMessage" runat="server" /></p>
</td>
</tr></table>
</form>
</body>
</html>
