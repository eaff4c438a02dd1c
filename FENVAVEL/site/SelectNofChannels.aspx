<%@ Page Language="C#" Inherits="FENVAVEL.SelectNofChannels" %>
<html>
<head>
<title id="m_htmlTitle" runat="server"></title>
<script type="text/javascript">
function Close(value) { window.returnValue = value; window.close(); }
</script>
<link href="bodystyle.css" type="text/css" rel="stylesheet" />
</head>
<body>
<form id="Form1" runat="server">
<asp:Label id="m_lblSelNrOfChannels" runat="server" /><br />
<asp:DropDownList id="lstNofChannels" runat="server" /><br />
<input type="button" id="btnOK" runat="server" onclick="var l = document.getElementById('lstNofChannels'); Close(l.options[l.selectedIndex].text);" />
<input type="button" id="btnCancel" runat="server" onclick="Close(-1);" />
</form>
</body>
</html>
