<%@ Page Language="C#" Inherits="FENVAVEL.RefreshForm" %>
<html>
<body>
<input type="hidden" id="m_txtHiddenRefreshInterval" runat="server" value="60000" />
<input type="hidden" id="m_txtHiddenAnyChanges" runat="server" value="0" />
<script type="text/javascript">
// A change the content frame shows: post its form back, which rebinds it.
if (document.getElementById('m_txtHiddenAnyChanges').value == '1') {
  var form = parent.main.document.forms[0];
  if (form) form.submit(); else parent.main.location.reload();
}
// While a row is edited the interval is int.MaxValue and the page polls nothing; it asks again every 15 s.
var interval = parseInt(document.getElementById('m_txtHiddenRefreshInterval').value, 10);
setTimeout(function () { location.reload(); }, interval == 2147483647 ? 15000 : interval);
</script>
</body>
</html>
