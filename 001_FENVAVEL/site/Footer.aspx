<%@ Page Language="C#" Inherits="FENVAVEL.Footer" %>
<html>
<body>
<asp:Label id="lblCopyright" runat="server" /> <asp:Label id="zentevikLbl" runat="server" />
</body>
</html>
