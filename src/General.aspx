<%@ Page Title="General" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="General.aspx.cs" Inherits="dravavio.General" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Browse Tables</h2>
    <asp:Panel ID="pnlDisplay" runat="server">
        <asp:DropDownList ID="ddlTable" runat="server" DataSourceID="SqlTablesDS" DataTextField="name" DataValueField="name" />
        <asp:SqlDataSource ID="SqlTablesDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name" />
        <asp:Button ID="btnDisplay" runat="server" Text="Display" OnClick="btnDisplay_Click" />
        <asp:Label ID="lblRecords" runat="server" />
        <asp:Label ID="lblNoRecords" runat="server" Visible="false" />
        <asp:Button ID="btnPrintSetUp" runat="server" Text="Print Set-Up" OnClick="btnPrintSetUp_Click" />
    </asp:Panel>
    <asp:Panel ID="pnlPrintColumns" runat="server" Visible="false">
        Columns to print:
        <asp:ListBox ID="lbxColumnNames" runat="server" SelectionMode="Multiple" Rows="8" DataSourceID="SqlColumnNamesDS" DataTextField="name" DataValueField="name" />
        <asp:SqlDataSource ID="SqlColumnNamesDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT name FROM pragma_table_info(@Table)">
            <SelectParameters>
                <asp:ControlParameter Name="Table" ControlID="ddlTable" PropertyName="SelectedValue" />
            </SelectParameters>
        </asp:SqlDataSource>
        <asp:Button ID="btnPrint" runat="server" Text="Print" OnClick="btnPrint_Click" />
    </asp:Panel>
    <asp:GridView ID="gvBrowse" runat="server" AllowPaging="true" AllowSorting="true" PageSize="20"
        OnPageIndexChanging="gvBrowse_PageIndexChanging" OnSorting="gvBrowse_Sorting" OnRowDataBound="gvBrowse_RowDataBound" />

    <h2>Questionable Employment</h2>
    <asp:RadioButtonList ID="rblEmployment" runat="server" AutoPostBack="true" RepeatDirection="Horizontal" OnSelectedIndexChanged="rblEmployment_SelectedIndexChanged">
        <asp:ListItem Value="1" Text="Incumbent Not Specified" Selected="True" />
        <asp:ListItem Value="2" Text="Not Incumbent, Has Wage" />
        <asp:ListItem Value="3" Text="Incumbent, No Wage" />
    </asp:RadioButtonList>
    <asp:Button ID="btnPrintQuestionablEmployment" runat="server" Text="Print" OnClick="btnPrintQuestionablEmployment_Click" />
    <asp:Label ID="lblPrintResponse" runat="server" />
    <asp:GridView ID="gvIncumbent" runat="server" DataSourceID="SqlIncumbentDS" DataKeyNames="ApplicantId" AutoGenerateColumns="false"
        OnRowUpdating="gvIncumbent_RowUpdating" EmptyDataText="No records.">
        <Columns>
            <asp:TemplateField HeaderText="App Id">
                <ItemTemplate><asp:LinkButton ID="lbApplicantId" runat="server" Text='<%# Eval("ApplicantId") %>' OnClick="LinkButton_Click" /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Incumbent">
                <ItemTemplate><%# Eval("Incumbent") %></ItemTemplate>
                <EditItemTemplate>
                    <asp:DropDownList ID="ddlIncumbent" runat="server" DataSourceID="SqlYesNoDS" DataTextField="YesNoDescription" DataValueField="YesNoId"
                        AppendDataBoundItems="true" SelectedValue='<%# Bind("Incumbent") %>'>
                        <asp:ListItem Value="0" Text="" />
                    </asp:DropDownList>
                </EditItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="HourlySalary" HeaderText="Hourly Wage" ConvertEmptyStringToNull="false" />
            <asp:CommandField ShowEditButton="true" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlIncumbentDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT acm.ApplicantId, acm.Incumbent, (SELECT er.HourlySalary FROM EmploymentRetention er WHERE er.ApplicantId = acm.ApplicantId ORDER BY er.EmploymentRetentionId DESC LIMIT 1) AS HourlySalary FROM ApplicantCaseManager acm WHERE acm.Incumbent NOT IN (1, 2) ORDER BY acm.ApplicantId"
        UpdateCommand="UPDATE ApplicantCaseManager SET Incumbent = @Incumbent WHERE ApplicantId = @ApplicantId" />
    <asp:GridView ID="GridView1" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false" Visible="false" EmptyDataText="No records.">
        <Columns>
            <asp:TemplateField HeaderText="App Id">
                <ItemTemplate><asp:LinkButton ID="lbApplicantId" runat="server" Text='<%# Eval("ApplicantId") %>' OnClick="LinkButton_Click" /></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="Incumbent" HeaderText="Incumbent" />
            <asp:BoundField DataField="HourlySalary" HeaderText="Hourly Wage" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT * FROM (SELECT acm.ApplicantId, 'No' AS Incumbent, (SELECT er.HourlySalary FROM EmploymentRetention er WHERE er.ApplicantId = acm.ApplicantId ORDER BY er.EmploymentRetentionId DESC LIMIT 1) AS HourlySalary FROM ApplicantCaseManager acm WHERE acm.Incumbent = 2) WHERE HourlySalary &gt; 0 ORDER BY ApplicantId" />
    <asp:GridView ID="GridView2" runat="server" DataSourceID="SqlDataSource2" AutoGenerateColumns="false" Visible="false" EmptyDataText="No records.">
        <Columns>
            <asp:TemplateField HeaderText="App Id">
                <ItemTemplate><asp:LinkButton ID="lbApplicantId" runat="server" Text='<%# Eval("ApplicantId") %>' OnClick="LinkButton_Click" /></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="Incumbent" HeaderText="Incumbent" />
            <asp:BoundField DataField="HourlySalary" HeaderText="Hourly Wage" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT * FROM (SELECT acm.ApplicantId, 'Yes' AS Incumbent, (SELECT er.HourlySalary FROM EmploymentRetention er WHERE er.ApplicantId = acm.ApplicantId ORDER BY er.EmploymentRetentionId DESC LIMIT 1) AS HourlySalary FROM ApplicantCaseManager acm WHERE acm.Incumbent = 1) WHERE IFNULL(HourlySalary, 0) = 0 ORDER BY ApplicantId" />
    <asp:SqlDataSource ID="SqlYesNoDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT YesNoId, YesNoDescription FROM YesNoLookUp ORDER BY YesNoId" />

    <h2>InTaaccct Not Answered</h2>
    <asp:Button ID="btnInTaaccctNotAnswered" runat="server" Text="Print" OnClick="btnInTaaccctNotAnswered_Click" />
    <asp:GridView ID="gvNotInTaaccct" runat="server" DataSourceID="SqlNotInTaaccctDS" AutoGenerateColumns="false" EmptyDataText="No records.">
        <Columns>
            <asp:TemplateField HeaderText="App Id">
                <ItemTemplate><asp:LinkButton ID="lbApplicantId" runat="server" Text='<%# Eval("ApplicantId") %>' OnClick="LinkButton_Click" /></ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="InTaaccct" HeaderText="InTaaccct" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="SqlNotInTaaccctDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT ApplicantId, InTaaccct FROM Applicant WHERE IFNULL(InTaaccct, 0) NOT IN (1, 2) ORDER BY ApplicantId" />

    <asp:Panel ID="pnlCOSChange" runat="server">
        <h2>Course of Study Changes</h2>
        <asp:GridView ID="gvCOSChange" runat="server" DataSourceID="SqlCOSChangeDS" EmptyDataText="No records." />
        <asp:SqlDataSource ID="SqlCOSChangeDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT acs.ApplicantId, a.LastName, a.FirstName, acs.Term, acs.CourseOfStudy FROM ApplicantCourseOfStudy acs LEFT JOIN Applicant a ON a.ApplicantId = acs.ApplicantId WHERE acs.ApplicantId IN (SELECT ApplicantId FROM ApplicantCourseOfStudy GROUP BY ApplicantId HAVING COUNT(DISTINCT CourseOfStudy) &gt; 1) ORDER BY acs.ApplicantId, acs.Term" />
    </asp:Panel>
    <asp:Panel ID="pnlAwards" runat="server">
        <h2>Awards</h2>
        <asp:GridView ID="gvAwards" runat="server" DataSourceID="SqlAwardsDS" EmptyDataText="No records." />
        <asp:SqlDataSource ID="SqlAwardsDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT ac.ApplicantId, a.LastName, a.FirstName, cnl.CredentialNameDescription AS Credential, ac.DateAttained FROM ApplicantCredential ac LEFT JOIN Applicant a ON a.ApplicantId = ac.ApplicantId LEFT JOIN CredentialNameLookUp cnl ON cnl.CredentialNameId = ac.CredentialNameId ORDER BY ac.DateAttained DESC" />
    </asp:Panel>
</asp:Content>
