<%@ Page Language="C#" Inherits="FENVAVEL.Header" %>
<html>
<link href="bodystyle.css" type="text/css" rel="stylesheet" />
<body>
<asp:Image id="Image1" runat="server" ImageUrl="images/blank.gif" />
<asp:Label id="m_lblTitle" runat="server" />
<input type="hidden" id="txtHiddenRefreshInterval" runat="server" value="60000" />
<script type="text/javascript">
setTimeout(function () { location.reload(); }, parseInt(document.getElementById('txtHiddenRefreshInterval').value, 10));
</script>
</body>
</html>
