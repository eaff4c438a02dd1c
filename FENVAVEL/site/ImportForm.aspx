<%@ Page Language="C#" Inherits="FENVAVEL.ImportForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server" enctype="multipart/form-data">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="PackAndGoMainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server" />
</td>
<td valign="top">
  <h3><asp:Image id="m_imgImport" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <asp:Panel id="Panel1" runat="server">
    <input type="file" id="m_inputFile" runat="server" /> <asp:LinkButton id="m_cmdOK" runat="server" />
    <p><asp:Label id="m_txtError" runat="server" /></p>
  </asp:Panel>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
</td>
</tr></table>
</form>
</body>
</html>
