<%@ Page Title="Application Log" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="AppLog.aspx.cs" Inherits="dravavio.AppLog" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2><asp:Label ID="lblCurrentSite" runat="server" Text="Application Log" /></h2>
    <asp:Panel ID="Panel1" runat="server">
        Level:
        <asp:DropDownList ID="ddlLevel" runat="server" AutoPostBack="true" AppendDataBoundItems="true"
            DataSourceID="SqlLevelDS" DataTextField="Level" DataValueField="Level">
            <asp:ListItem Text="All" Value="%" />
        </asp:DropDownList>
        <asp:SqlDataSource ID="SqlLevelDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT DISTINCT Level FROM Log ORDER BY Level" />
        Logger:
        <asp:DropDownList ID="ddlLogger" runat="server" AutoPostBack="true" AppendDataBoundItems="true"
            DataSourceID="SqlLoggerDS" DataTextField="Logger" DataValueField="Logger">
            <asp:ListItem Text="All" Value="%" />
        </asp:DropDownList>
        <asp:SqlDataSource ID="SqlLoggerDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT DISTINCT Logger FROM Log ORDER BY Logger" />
        Start: <asp:TextBox ID="txtStart" runat="server" AutoPostBack="true" />
        End: <asp:TextBox ID="txtEnd" runat="server" AutoPostBack="true" />
    </asp:Panel>
    <p>Message: <asp:Label ID="lblMessage" runat="server" /></p>
    <p>Exception: <asp:Label ID="lblException" runat="server" Text="Click Select to view the Exception" ForeColor="Silver" /></p>
    <asp:GridView ID="gvLog" runat="server" DataSourceID="SqlLogDS" DataKeyNames="Id" AutoGenerateColumns="false"
        AllowPaging="true" PageSize="25" OnSelectedIndexChanged="gvLog_SelectedIndexChanged">
        <Columns>
            <asp:CommandField ShowSelectButton="true" />
            <asp:BoundField DataField="Date" HeaderText="Date" />
            <asp:BoundField DataField="Level" HeaderText="Level" />
            <asp:BoundField DataField="Logger" HeaderText="Logger" />
            <asp:BoundField DataField="Message" HeaderText="Message" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlLogDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT Id, Date, Level, Logger, Message FROM Log WHERE Level LIKE @Level AND Logger LIKE @Logger AND Date &gt;= @Start AND Date &lt; date(@End, '+1 day') ORDER BY Id DESC">
        <SelectParameters>
            <asp:ControlParameter Name="Level" ControlID="ddlLevel" PropertyName="SelectedValue" />
            <asp:ControlParameter Name="Logger" ControlID="ddlLogger" PropertyName="SelectedValue" />
            <asp:ControlParameter Name="Start" ControlID="txtStart" PropertyName="Text" Type="DateTime" />
            <asp:ControlParameter Name="End" ControlID="txtEnd" PropertyName="Text" Type="DateTime" />
        </SelectParameters>
    </asp:SqlDataSource>
</asp:Content>
