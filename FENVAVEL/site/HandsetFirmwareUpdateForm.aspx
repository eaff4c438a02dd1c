<%@ Page Language="C#" Inherits="FENVAVEL.HandsetFirmwareUpdateForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <iframe src="MainMenuForm.aspx" width="100%" height="320" frameborder="0"></iframe>
  <asp:Panel id="HandsetFWUMenu" runat="server">
    <a href="HandsetFirmwareUpdateForm.aspx">Handsets</a><br />
    <a href="AddHandset.aspx">Add Handsets</a><br />
    <a href="ConfigureFWUForm.aspx">Configuration</a><br />
    <a href="DefineFirmwareImagesForm.aspx">Firmware Images</a><br />
    <a href="FWUStatistics.aspx">Statistics</a>
  </asp:Panel>
</td>
<td valign="top">
  <h3><asp:Label id="lblTitle" runat="server" /></h3>
  <p><asp:Label id="FWUServiceStatusLabel" runat="server" /> <asp:Label id="lblProcessState" runat="server" /></p>
  <p><asp:LinkButton id="cmdStartUpdate" runat="server" /> | <asp:LinkButton id="cmdCancelUpdate" runat="server" /> |
    <asp:LinkButton id="cmdReschedule" runat="server" /> | <asp:LinkButton id="cmdRemove" runat="server" /> |
    <asp:LinkButton id="cmdRemoveReady" runat="server" /></p>
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
  <asp:DataGrid id="m_DataGrid" runat="server" DataSource='<%# m_HandsetView %>' AutoGenerateColumns="False" AllowSorting="True">
    <Columns>
      <asp:BoundColumn DataField="Number" SortExpression="Number" ReadOnly="True" />
      <asp:BoundColumn DataField="Comment" SortExpression="Comment" ReadOnly="True" />
      <asp:BoundColumn DataField="PPModelID" SortExpression="PPModelID" ReadOnly="True" />
      <asp:BoundColumn DataField="PPSWVersion" SortExpression="PPSWVersion" ReadOnly="True" />
      <asp:BoundColumn DataField="FWUState" SortExpression="FWUState" ReadOnly="True" />
      <asp:BoundColumn DataField="FWUProgress" SortExpression="FWUProgress" ReadOnly="True" />
      <asp:BoundColumn DataField="FWURetryAttempts" SortExpression="FWURetryAttempts" ReadOnly="True" />
      <asp:ButtonColumn CommandName="Select" Text="select" Visible="False" />
    </Columns>
  </asp:DataGrid>
</td>
</tr></table>
<input type="hidden" id="m_hiddenKey" runat="server" />
</form>
</body>
</html>
