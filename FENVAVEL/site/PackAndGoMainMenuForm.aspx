<%@ Page Language="C#" Inherits="FENVAVEL.PackAndGoMainMenuForm" %>
<html>
<link href="bodystyle.css" type="text/css" rel="stylesheet" />
<body>
<form id="Form1" runat="server">
<asp:Table id="m_MainMenuHeader" runat="server" Width="100%"><asp:TableRow><asp:TableCell /></asp:TableRow></asp:Table>
<asp:HyperLink id="m_cmdPari" runat="server" NavigateUrl="PariForm.aspx" Target="main"><asp:Image id="m_imgPari" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtPari" runat="server" /></asp:HyperLink><br />
<asp:HyperLink id="m_cmdAddRange" runat="server" NavigateUrl="PackAndGoAddRangeForm.aspx" Target="main"><asp:Image id="m_imgAddRange" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtAddRange" runat="server" /></asp:HyperLink><br />
<asp:HyperLink id="m_cmdPrepareSubscriptions" runat="server" NavigateUrl="PrepareSubscriptionsForm.aspx" Target="main"><asp:Image id="m_imgPrepareSubscriptions" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtPrepareSubscriptions" runat="server" /></asp:HyperLink><br />
<asp:HyperLink id="m_cmdExport" runat="server" NavigateUrl="ExportForm.aspx" Target="main"><asp:Image id="m_imgExport" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtExport" runat="server" /></asp:HyperLink><br />
<asp:HyperLink id="m_cmdExportAnySubscription" runat="server" NavigateUrl="ExportAnySubscription.aspx" Target="main"><asp:Image id="m_imgExportAnySubscription" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtExportAnySubscription" runat="server" /></asp:HyperLink><br />
<asp:HyperLink id="m_cmdImport" runat="server" NavigateUrl="ImportForm.aspx" Target="main"><asp:Image id="m_imgImport" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtImport" runat="server" /></asp:HyperLink><br />
<asp:HyperLink id="m_cmdBackToMain" runat="server" NavigateUrl="MainMenuForm.aspx"><asp:Image id="m_imgBackToMain" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtBackToMain" runat="server" /></asp:HyperLink>
</form>
</body>
</html>
