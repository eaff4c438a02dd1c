<%@ Page Language="C#" Inherits="FENVAVEL.GetArchive" %>
<html>
<head>
<title id="htmlTitle" runat="server"></title>
<script type="text/javascript">
// The main menu reads [choice, e-mail address]: "1" a new archive, "2" the nightly one, "0" cancelled.
function Close(choice) {
  var mail = document.getElementById('chkSendEmail');
  window.returnValue = [choice, mail && mail.checked ? document.getElementById('txtAddressEmailTo').value : ''];
  window.close();
}
</script>
<link href="bodystyle.css" type="text/css" rel="stylesheet" />
</head>
<body>
<form id="Form1" runat="server">
<asp:RadioButtonList id="rblOptions" runat="server">
  <asp:ListItem Value="1" />
  <asp:ListItem Value="2" />
</asp:RadioButtonList>
<asp:CheckBox id="chkSendEmail" runat="server" /> <asp:TextBox id="txtAddressEmailTo" runat="server" /><br />
<input type="button" id="btnOK" runat="server" onclick="var o = document.getElementsByName('rblOptions'); Close(o[0].checked ? '1' : o[1].checked ? '2' : '0');" />
<input type="button" id="btnCancel" runat="server" onclick="Close('0');" />
</form>
</body>
</html>
