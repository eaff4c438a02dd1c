<%@ Page Language="C#" Inherits="FENVAVEL.SubscriptionsForm" %>
<html>
<head><title>DAP Manager</title><link href="bodystyle.css" type="text/css" rel="stylesheet" /></head>
<body onkeypress="OnKeyPress()">
<form id="Form1" runat="server">
<table width="100%"><tr>
<td valign="top" width="220">
  <asp:Panel id="m_MainMenuPanel" runat="server"><iframe src="MainMenuForm.aspx" width="100%" height="100%" frameborder="0"></iframe></asp:Panel>
  <asp:Panel id="m_MenuPanel" runat="server">
    <div id="m_SubscriptionsMenuPanel" runat="server" style="position:relative;height:145px;">
      <asp:Table id="m_SubsMenuHeader" runat="server" Width="100%"><asp:TableRow><asp:TableCell /></asp:TableRow></asp:Table>
      <asp:LinkButton id="m_cmdEnable" runat="server" style="position:absolute;top:25px;"><asp:Image id="m_imgEnable" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtEnable" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdEnableMultiSite" runat="server" OnClick="m_cmdEnableMultiSite_Click" style="position:absolute;top:45px;"><asp:Image id="m_imgEnableMultiSite" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtEnableMultiSite" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdDisable" runat="server" style="position:absolute;top:65px;"><asp:Image id="m_imgDisable" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtDisable" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdRemove" runat="server" style="position:absolute;top:85px;"><asp:Image id="m_imgRemove" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtRemove" runat="server" /></asp:LinkButton>
      <asp:LinkButton id="m_cmdDeleteNumber" runat="server" style="position:absolute;top:105px;"><asp:Image id="m_imgDeleteNumber" runat="server" ImageUrl="images/blank.gif" /> <asp:Literal id="m_txtDeleteNumber" runat="server" /></asp:LinkButton>
    </div>
  </asp:Panel>
</td>
<td valign="top" style="position:relative;">
  <h3><asp:Image id="m_imgSubscriptions" runat="server" ImageUrl="images/16t-Subscriptions.gif" /> <asp:Label id="m_lblTitle" runat="server" /></h3>
  <asp:Label id="m_lblPark" runat="server" />
  <p><asp:Label id="m_lblStatus" runat="server" /></p>
  <asp:Label id="m_lblFilter" runat="server" /> <asp:DropDownList id="m_DropDownListFilter" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListFilter_SelectedIndexChanged" />
  <asp:Label id="m_lblDnrFrom" runat="server" /> <input type="text" id="m_txtDnrFrom" runat="server" />
  <asp:RegularExpressionValidator id="m_ValidateDnrFrom" runat="server" ControlToValidate="m_txtDnrFrom" ValidationExpression="[0-9*#]*" />
  <asp:Label id="m_lblDnrTo" runat="server" /> <input type="text" id="m_txtDnrTo" runat="server" />
  <asp:RegularExpressionValidator id="m_ValidateDnrTo" runat="server" ControlToValidate="m_txtDnrTo" ValidationExpression="[0-9*#]*" />
  <asp:RadioButtonList id="m_DnrFromOptionsList" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow" />
  <asp:LinkButton id="m_cmdOK" runat="server" /> <asp:Label id="m_txtDnrError" runat="server" />
  <asp:Label id="m_lblRPN" runat="server" /> <asp:DropDownList id="m_DropDownListRPN" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListRPN_SelectedIndexChanged" />
  <asp:Label id="m_lblSubscriptionStatus" runat="server" /> <asp:DropDownList id="m_DropDownListStatus" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListStatus_SelectedIndexChanged" />
  <asp:Label id="m_lblAP" runat="server" /> <asp:DropDownList id="m_DropDownListAP" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListAP_SelectedIndexChanged" />
  <asp:Label id="m_lblRegistrationStatus" runat="server" /> <asp:DropDownList id="m_DropDownListRegistrationStatus" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListRegistrationStatus_SelectedIndexChanged" />
  <asp:Label id="m_lblHandsetType" runat="server" /> <asp:DropDownList id="m_DropDownListHandsetType" runat="server" AutoPostBack="True" OnSelectedIndexChanged="m_DropDownListHandsetTypes_SelectedIndexChanged" />
  <table id="Resize" runat="server"><tr><td>
  <asp:DataGrid id="dataGrid" runat="server" DataSource='<%# subscriptionView %>' OnSelectedIndexChanged="DataGrid_SelectedIndexChanged"
      AutoGenerateColumns="False" AllowPaging="True" AllowSorting="True">
    <Columns>
      <asp:TemplateColumn HeaderText="Number" SortExpression="Number">
        <ItemTemplate><asp:Label id="lblNumber" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Number") %>' /><asp:Label id="lblSelected" runat="server" Visible="False" /></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editNumber" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Number") %>' /><asp:Label id="lblSelected" runat="server" Visible="False" /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:BoundColumn DataField="Status" HeaderText="Status" SortExpression="Status" ReadOnly="True" />
      <asp:TemplateColumn HeaderText="PIN">
        <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "PIN") %></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editPIN" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "PIN") %>' /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn HeaderText="RPN" SortExpression="RPN">
        <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "RPN", "{0:X3}") %></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editRPN" runat="server" /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:TemplateColumn HeaderText="Multi-Site">
        <ItemTemplate><asp:Label id="lblItemMultiSite" runat="server" /></ItemTemplate>
        <EditItemTemplate><asp:Label id="lblEditItemMultiSite" runat="server" /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:BoundColumn DataField="APStatus" HeaderText="Presence" SortExpression="APStatus" ReadOnly="True" />
      <asp:BoundColumn DataField="REGStatus" HeaderText="Registration status" SortExpression="REGStatus" ReadOnly="True" />
      <asp:BoundColumn DataField="PPModelID" HeaderText="Handset type" SortExpression="PPModelID" ReadOnly="True" />
      <asp:BoundColumn DataField="PPSWVersion" HeaderText="SW version" ReadOnly="True" />
      <asp:TemplateColumn HeaderText="Comment" SortExpression="Comment">
        <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "Comment") %></ItemTemplate>
        <EditItemTemplate><asp:TextBox id="editComment" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Comment") %>' /></EditItemTemplate>
      </asp:TemplateColumn>
      <asp:ButtonColumn CommandName="Select" Text="select" Visible="False" />
      <asp:EditCommandColumn />
    </Columns>
  </asp:DataGrid>
  </td></tr></table>
</td>
</tr></table>
<input type="hidden" id="m_txtHiddenScrollPos" runat="server" />
<input type="hidden" id="m_hiddenKey" runat="server" />
</form>
</body>
</html>
