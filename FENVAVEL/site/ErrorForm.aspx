<%@ Page Language="C#" Inherits="FENVAVEL.ErrorForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
<div id="HeaderTitle" runat="server"><asp:Image id="Image1" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="TitleLabel" runat="server" /></div>
<p><asp:Label id="ErrorLabel" runat="server" Font-Bold="True" /></p>
<p><asp:Label id="HintLabel" runat="server" /></p>
<p><asp:LinkButton id="GetArchiveButton" runat="server" OnClick="GetArchiveButton_Click" /><asp:Literal id="m_txtArchive" runat="server" /></p>
<p><asp:LinkButton id="RestartButton" runat="server" OnClick="RestartButton_Click" /><asp:Literal id="m_txtBackToMain" runat="server" /></p>
<p><asp:Label id="ExceptionLabel" runat="server" /></p>
<input type="hidden" id="HiddenGetArchiveTextBox" runat="server" />
<input type="hidden" id="HiddenEmailToTextBox" runat="server" />
</form>
</body>
</html>
