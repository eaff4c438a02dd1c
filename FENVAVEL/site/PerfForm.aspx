<%@ Page Language="C#" Inherits="FENVAVEL.PerfForm" %>
<html>
<head><title>DAP Manager</title></head>
<frameset rows="40,*,20,0" border="0">
  <frame name="header" src="Header.aspx" scrolling="no" noresize>
  <frame name="main" src="PerfFormManager.aspx<%= Request.Url.Query %>">
  <frame name="footer" src="Footer.aspx" scrolling="no" noresize>
  <frame name="refresh" src="RefreshForm.aspx" noresize>
</frameset>
</html>
