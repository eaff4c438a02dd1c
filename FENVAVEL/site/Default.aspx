<%@ Page Language="C#" %>
<html>
<head><title>DAP Manager</title></head>
<frameset rows="40,*,20,0" border="0">
  <frame name="header" src="Header.aspx" scrolling="no" noresize>
  <frame name="main" src="SubscriptionsForm.aspx">
  <frame name="footer" src="Footer.aspx" scrolling="no" noresize>
  <frame name="refresh" src="RefreshForm.aspx" noresize>
</frameset>
</html>
