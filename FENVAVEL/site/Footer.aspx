<%@ Page Language="C#" Inherits="FENVAVEL.Footer" %>
<html>
<link href="bodystyle.css" type="text/css" rel="stylesheet" />
<body>
<asp:Label id="lblCopyright" runat="server" /> <asp:Label id="zentevikLbl" runat="server" />
</body>
</html>
