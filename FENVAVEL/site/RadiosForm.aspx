<%@ Page Language="C#" Inherits="FENVAVEL.RadiosForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body>
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="MainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server">
    <div id="m_RadioMenuPanel" runat="server" style="position:relative;">
      <asp:Table id="m_RadioMenuHeader" runat="server" Width="100%"><asp:TableRow><asp:TableCell /></asp:TableRow></asp:Table>
      <asp:LinkButton id="m_cmdReboot" runat="server" style="position:absolute;top:25px;"><asp:Image id="m_imgReboot" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtReboot" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdRebootAll" runat="server" style="position:absolute;top:45px;"><asp:Image id="m_imgRebootAll" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtRebootAll" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdRemove" runat="server" style="position:absolute;top:65px;"><asp:Image id="m_imgRemove" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtRemove" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdSetNrChannels" runat="server" style="position:absolute;top:85px;"><asp:Image id="m_imgSetNrChannels" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtSetNrChannels" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdConnect" runat="server" style="position:absolute;"><asp:Literal id="m_txtConnect" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdImportRPNs" runat="server" style="position:absolute;"><asp:Image id="m_imgImportRPNs" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtImportRPNs" runat="server" /></asp:LinkButton>
    </div>
    <div id="m_GpsPanel" runat="server">
      <asp:Table id="m_GpsMenuHeader" runat="server" Width="100%"><asp:TableRow><asp:TableCell /></asp:TableRow></asp:Table>
      <asp:Label id="m_lblGpsFrequency" runat="server" /> <asp:TextBox id="m_txtGpsFrequency" runat="server" ReadOnly="True" /><br />
      <asp:Label id="m_lblGpsId" runat="server" /> <asp:TextBox id="m_txtGpsId" runat="server" ReadOnly="True" /><br />
      <asp:Label id="m_lblLatitude" runat="server" /> <asp:TextBox id="m_txtLatitude" runat="server" ReadOnly="True" /><br />
      <asp:Label id="m_lblLongitude" runat="server" /> <asp:TextBox id="m_txtLongitude" runat="server" ReadOnly="True" /><br />
      <asp:Label id="m_lblTimeStamp" runat="server" /> <asp:TextBox id="m_txtTimeStamp" runat="server" ReadOnly="True" /><br />
      <asp:LinkButton id="m_cmdGpsPosition" runat="server" OnClick="m_cmdGpsPosition_Click" /><asp:Literal id="m_txtGpsPosition" runat="server" />
    </div>
  </asp:Panel>
</td>
<td valign="top">
  <h3><asp:Image id="m_imgTitle" runat="server" ImageUrl="images/blank.gif" /> <asp:Label id="m_lblTitle" runat="server" /> <asp:Image id="Image1" runat="server" ImageUrl="images/blank.gif" /></h3>
  <asp:Label id="m_lblBO" runat="server" />
  <asp:DropDownList id="m_DropDownListBO" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListBO_SelectedIndexChanged" />
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
  <asp:DataGrid id="m_DataGrid" runat="server" DataSource='<%# m_RadioView %>' OnSelectedIndexChanged="m_DataGrid_SelectedIndexChanged"
      AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True">
    <Columns>
      <asp:TemplateColumn HeaderText="RPN" SortExpression="RPN">
        <ItemTemplate><asp:Label id="lblRPN" runat="server" /><asp:Label id="lblSelected" runat="server" Visible="False" /></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editRPN" runat="server" /><asp:Label id="lblSelected" runat="server" Visible="False" /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:BoundColumn DataField="Status" HeaderText="Working" SortExpression="Status" ReadOnly="True" />
      <asp:BoundColumn DataField="IPAddress" HeaderText="IP Address" SortExpression="IPAddress" ReadOnly="True" />
      <asp:BoundColumn DataField="MACAddress" HeaderText="MAC Address" SortExpression="MACAddress" ReadOnly="True" />
      <asp:BoundColumn DataField="PackageID" HeaderText="Package ID" SortExpression="PackageID" ReadOnly="True" />
      <asp:TemplateColumn HeaderText="Number of channels">
        <ItemTemplate><asp:Label id="lblNofChannels" runat="server" /></ItemTemplate>
        <EditItemTemplate><asp:Label id="lblNofChannelsEdit" runat="server" /><asp:DropDownList id="lstNofChannels" runat="server"
            DataSource='<%# m_DectDataSet %>' DataMember="NofChannels" DataTextField="NumberOfChannels" /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:BoundColumn DataField="NofHandsets" HeaderText="Number of handsets" SortExpression="NofHandsets" ReadOnly="True" />
      <asp:TemplateColumn HeaderText="Comment" SortExpression="Comment">
        <ItemTemplate><asp:Label id="lblComment" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Comment") %>' /></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editComment" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Comment") %>' /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:ButtonColumn CommandName="Select" Text="select" Visible="False" />
      <asp:EditCommandColumn />
      <asp:BoundColumn DataField="RPN" Visible="False" ReadOnly="True" />
      <asp:BoundColumn DataField="NofChannels" Visible="False" ReadOnly="True" />
    </Columns>
  </asp:DataGrid>
</td>
</tr></table>
<input type="hidden" id="m_txtHiddenScrollPos" runat="server" />
<input type="hidden" id="m_hiddenKey" runat="server" />
<input type="hidden" id="txtSelectNofChannels" runat="server" value="-1" />
</form>
</body>
</html>
