<%@ Page Language="C#" Inherits="FENVAVEL.ExportAnySubscriptionForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="ExportForm" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="PackAndGoMainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server" />
</td>
<td valign="top">
  <h3><asp:Image id="m_imgExport" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <asp:Panel id="Panel1" runat="server">
    <table><tr>
      <td><asp:Label id="m_lblSelection" runat="server" /><br /><asp:ListBox id="lstSelectSubscription" runat="server" SelectionMode="Multiple" Rows="10" /></td>
      <td>
        <asp:Button id="btnSelect" runat="server" Text="&gt;" OnClick="btnSelect_Click" /><br />
        <asp:Button id="btnSelectAll" runat="server" Text="&gt;&gt;" OnClick="btnSelectAll_Click" /><br />
        <asp:Button id="btnRemove" runat="server" Text="&lt;" OnClick="btnRemove_Click" /><br />
        <asp:Button id="btnRemoveAll" runat="server" Text="&lt;&lt;" OnClick="btnRemoveAll_Click" />
      </td>
      <td><asp:Label id="m_lblExport" runat="server" /><br /><asp:ListBox id="lstExportSubscriptions" runat="server" SelectionMode="Multiple" Rows="10" /></td>
    </tr></table>
    <asp:CheckBox id="chkDelete" runat="server" /><br />
    <asp:LinkButton id="m_cmdOK" runat="server" />
    <p><asp:Label id="m_txtError" runat="server" /></p>
  </asp:Panel>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
</td>
</tr></table>
</form>
</body>
</html>
