<%@ Page Language="C#" Inherits="FENVAVEL.PerfFormManager" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="PerfForm" runat="server">
<h3><asp:Label id="m_lblTitle" runat="server" Text="Performance Manager" /></h3>
<asp:HyperLink id="backToMain" runat="server" NavigateUrl="Default.aspx" Target="_top"><asp:Literal id="m_txtBackToMain" runat="server" Text="Back to the main menu" /></asp:HyperLink>
<div id="m_MainPanel" runat="server">
  <asp:Table id="Table3" runat="server" Width="100%"><asp:TableRow><asp:TableCell Text="Archive" /></asp:TableRow></asp:Table>
  <asp:LinkButton id="m_ArchiveFiles" runat="server" OnClick="m_ArchiveFiles_Click" Text="Archive" /><br />
  <asp:LinkButton id="m_SplittedArchive" runat="server" OnClick="m_SplittedArchive_Click" Text="Split archive" /><br />
  <asp:Label id="m_StatusArchive" runat="server" />
</div>
<div id="m_CountersPanel" runat="server">
  <asp:Table id="Table2" runat="server" Width="100%"><asp:TableRow><asp:TableCell Text="Performance counters" /></asp:TableRow></asp:Table>
  <asp:LinkButton id="m_EPM" runat="server" OnClick="m_EPM_Click" Text="EPM counters" /><br />
  <asp:LinkButton id="m_UPM" runat="server" OnClick="m_UPM_Click" Text="UPM counters" />
</div>
<div id="m_VisibilityPanel" runat="server">
  <asp:Table id="Table1" runat="server" Width="100%"><asp:TableRow><asp:TableCell Text="Visibility" /></asp:TableRow></asp:Table>
  <asp:HyperLink id="m_cmdNbrOfClusters" runat="server" NavigateUrl="ShowFileForm.aspx?cluster"><asp:Literal id="m_lblNbrOfClusters" runat="server" Text="Number of clusters" /></asp:HyperLink>
  <asp:TextBox id="m_txtNbrOfClusters" runat="server" ReadOnly="True" /><br />
  <asp:Label id="m_lblTimestamp" runat="server" Text="Timestamp" /> <asp:TextBox id="m_txtTimestamp" runat="server" ReadOnly="True" /><br />
  <asp:LinkButton id="m_GetVisibility" runat="server" OnClick="m_SaveVisibility_Click" Text="Get visibility" /><br />
  <asp:LinkButton id="m_UpdateVisibility" runat="server" OnClick="m_UpdateVisibility_Click" Text="Update visibility" />
</div>
<div id="m_SubscriptionPanel" runat="server">
  <asp:Table id="Table4" runat="server" Width="100%"><asp:TableRow><asp:TableCell Text="Subscriptions" /></asp:TableRow></asp:Table>
  <asp:LinkButton id="btnSync" runat="server" OnClick="btnSyncOnClick" Text="Synchronize with sm.xml" />
</div>
<div id="m_DebugPanel" runat="server">
  <asp:Table id="Table5" runat="server" Width="100%"><asp:TableRow><asp:TableCell Text="Debug trace" /></asp:TableRow></asp:Table>
  <asp:CheckBox id="checkEnableLogging" runat="server" AutoPostBack="True" OnCheckedChanged="m_CheckEnableLogging" Text="Enable logging" /><br />
  <asp:Label id="m_StatusText" runat="server" />
</div>
</form>
</body>
</html>
