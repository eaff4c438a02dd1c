<%@ Page Language="C#" Inherits="FENVAVEL.MainMenuForm" %>
<html>
<link href="bodystyle.css" type="text/css" rel="stylesheet" />
<body onload="OnLoad()">
<form id="Form1" runat="server">
<asp:Table id="m_MainMenuHeader" runat="server" Width="100%"><asp:TableRow><asp:TableCell /></asp:TableRow></asp:Table>
<asp:HyperLink id="m_cmdSubscriptions" runat="server" NavigateUrl="SubscriptionsForm.aspx" Target="_parent" style="position:absolute;top:25px;"><asp:Image id="m_imgSubscriptions" runat="server" ImageUrl="images/16t-Subscriptions.gif" /> <asp:Literal id="m_txtSubscriptions" runat="server" /></asp:HyperLink>
<asp:HyperLink id="m_cmdRadios" runat="server" NavigateUrl="RadiosForm.aspx" Target="_parent" style="position:absolute;top:45px;"><asp:Image id="m_imgRadios" runat="server" /> <asp:Literal id="m_txtRadios" runat="server" /></asp:HyperLink>
<asp:HyperLink id="m_cmdLicences" runat="server" NavigateUrl="LicencesForm.aspx" Target="_parent" style="position:absolute;top:65px;"><asp:Image id="m_imgLicences" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtLicences" runat="server" /></asp:HyperLink>
<table id="Table1" style="position:absolute;top:85px;">
  <tr><td><asp:Label id="m_lblHandsets" runat="server" /></td><td><asp:Label id="m_lblNrOfPPs" runat="server" /></td></tr>
  <tr><td><asp:Label id="m_lblMultisiteHandsets" runat="server" /></td><td><asp:Label id="m_lblNrOfMobPPs" runat="server" /></td></tr>
  <tr><td><asp:Label id="m_lbl2ChannelUpgrade" runat="server" /></td><td><asp:Label id="m_lblNrOf2ChanUpgrades" runat="server" /></td></tr>
</table>
<asp:HyperLink id="m_cmdAddRange" runat="server" NavigateUrl="AddRangeForm.aspx" Target="_parent" style="position:absolute;top:145px;"><asp:Image id="m_imgAddRange" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtAddRange" runat="server" /></asp:HyperLink>
<asp:LinkButton id="m_cmdBackup" runat="server" style="position:absolute;top:165px;"><asp:Image id="m_imgBackup" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtBackup" runat="server" /></asp:LinkButton>
<asp:HyperLink id="m_cmdHistory" runat="server" NavigateUrl="HistoryForm.aspx" Target="_parent" style="position:absolute;top:185px;"><asp:Image id="m_imgHistory" runat="server" /> <asp:Literal id="m_txtHistory" runat="server" /></asp:HyperLink>
<asp:HyperLink id="m_cmdPackUpAndGo" runat="server" NavigateUrl="PackAndGoMainMenuForm.aspx" Target="_parent" style="position:absolute;top:205px;"><asp:Image id="m_imgPackUpAndGo" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtPackUpAndGo" runat="server" /></asp:HyperLink>
<asp:LinkButton id="m_cmdGetArchive" runat="server" OnClick="m_cmdGetArchive_Click" style="position:absolute;top:225px;"><asp:Image id="m_imgArchive" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtArchive" runat="server" /></asp:LinkButton>
<asp:HyperLink id="m_cmdHandsetFirmwareUpdate" runat="server" NavigateUrl="HandsetFirmwareUpdateForm.aspx" Target="_parent" style="position:absolute;top:245px;"><asp:Image id="m_imgHandsetFirmwareUpdate" runat="server" /> <asp:Literal id="m_txtHandsetFirmwareUpdateString" runat="server" /></asp:HyperLink>
<asp:HyperLink id="m_cmdPingError" runat="server" NavigateUrl="ShowFileForm.aspx?pingerror" Target="_parent" style="position:absolute;top:265px;"><asp:Image id="m_imgPingError" runat="server" /> <asp:Literal id="m_txtPingError" runat="server" /></asp:HyperLink>
<asp:HyperLink id="m_cmdPerformance" runat="server" NavigateUrl="PerfForm.aspx" Target="_parent" style="position:absolute;top:285px;"><asp:Image id="m_imgPerformance" runat="server" /> <asp:Literal id="m_txtPerformance" runat="server" /></asp:HyperLink>
<input type="hidden" id="m_txtHiddenGetArchive" runat="server" />
<input type="hidden" id="m_txtHiddenEmailTo" runat="server" />
</form>
</body>
</html>
