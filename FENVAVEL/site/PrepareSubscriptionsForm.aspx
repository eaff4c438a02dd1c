<%@ Page Language="C#" Inherits="FENVAVEL.PrepareSubscriptionsForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body onkeypress="OnKeyPress()">
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="PackAndGoMainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server">
    <asp:Table id="m_SubsMenuHeader" runat="server" Width="100%"><asp:TableRow><asp:TableCell /></asp:TableRow></asp:Table>
    <asp:LinkButton id="m_cmdEnable" runat="server"><asp:Image id="m_imgEnable" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtEnable" runat="server" /></asp:LinkButton><br />
    <asp:LinkButton id="m_cmdDisable" runat="server"><asp:Image id="m_imgDisable" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtDisable" runat="server" /></asp:LinkButton><br />
    <asp:LinkButton id="m_cmdRemove" runat="server"><asp:Image id="m_imgRemove" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtRemove" runat="server" /></asp:LinkButton><br />
    <asp:LinkButton id="m_cmdDeleteNumber" runat="server"><asp:Image id="m_imgDeleteNumber" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtDeleteNumber" runat="server" /></asp:LinkButton><br />
    <asp:LinkButton id="m_cmdExport" runat="server"><asp:Image id="m_imgExport" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtExport" runat="server" /></asp:LinkButton><br />
    <asp:LinkButton id="m_cmdClearHost" runat="server"><asp:Image id="m_imgClearHost" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtClearHost" runat="server" /></asp:LinkButton>
  </asp:Panel>
</td>
<td valign="top">
  <h3><asp:Image id="m_imgSubscriptions" runat="server" ImageUrl="images/16t-Subscriptions.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <asp:Label id="m_lblPark" runat="server" />
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
  <asp:DataGrid id="m_DataGrid" runat="server" DataSource='<%# subscriptionView %>' OnSelectedIndexChanged="m_DataGrid_SelectedIndexChanged"
      AutoGenerateColumns="False" AllowSorting="True">
    <Columns>
      <asp:TemplateColumn HeaderText="Number" SortExpression="PrepNumber">
        <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "PrepNumber") %></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editNumber" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "PrepNumber") %>' /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:BoundColumn DataField="Status" HeaderText="Status" ReadOnly="True" />
      <asp:TemplateColumn HeaderText="PIN">
        <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "PIN") %></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editPIN" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "PIN") %>' /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn HeaderText="Comment">
        <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "Comment") %></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editComment" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Comment") %>' /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:ButtonColumn CommandName="Select" Text="select" Visible="False" />
      <asp:EditCommandColumn />
      <asp:TemplateColumn Visible="False">
        <ItemTemplate><asp:Label id="lblPrepNumber" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Number") %>' /><asp:Label id="lblSelected" runat="server" /></ItemTemplate>
        <EditItemTemplate><asp:Label id="lblPrepNumber" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Number") %>' /><asp:Label id="lblSelected" runat="server" /></EditItemTemplate>
      </asp:TemplateColumn>
    </Columns>
  </asp:DataGrid>
</td>
</tr></table>
<input type="hidden" id="m_txtHiddenScrollPos" runat="server" />
<input type="hidden" id="m_hiddenKey" runat="server" />
</form>
</body>
</html>
