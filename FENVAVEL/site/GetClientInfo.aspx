<%@ Page Language="C#" Inherits="FENVAVEL.GetClientInfo" %>
<html>
<head>
<title>DAP Manager</title>
<script type="text/javascript">
if (location.search.indexOf('res=') < 0) location.replace('GetClientInfo.aspx?res=' + screen.height);
</script>
</head>
<body></body>
</html>
