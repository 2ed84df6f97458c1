<%@ Page Title="Participants" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="EditParticipantData.aspx.cs" Inherits="dravavio.Searches.EditParticipantData" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Button ID="btnSearchPanel" runat="server" Text="Hide Search Panel" CssClass="btn btn-info btn-xs" OnClick="btnSearchPanel_Click" />
    <asp:Panel ID="pnlSearch" runat="server" DefaultButton="btnSearch">
        Student ID: <asp:TextBox ID="txtStudentID" runat="server" />
        Last Name: <asp:TextBox ID="txtLastName" runat="server" />
        First Name: <asp:TextBox ID="txtFirstName" runat="server" />
        <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_Click" />
        <asp:Button ID="btnAdd" runat="server" Text="Add Participant" OnClick="btnAdd_Click" />
        <asp:GridView ID="gvParticipant" runat="server" DataSourceID="SqlParticipantsDS" DataKeyNames="ApplicantId" AutoGenerateColumns="false"
            AllowPaging="true" PageSize="15" OnSelectedIndexChanged="gvParticipant_SelectedIndexChanged" OnDataBound="gvParticipant_DataBound">
            <Columns>
                <asp:CommandField ShowSelectButton="true" />
                <asp:BoundField DataField="ApplicantId" HeaderText="Student ID" />
                <asp:BoundField DataField="LastName" HeaderText="Last Name" />
                <asp:BoundField DataField="FirstName" HeaderText="First Name" />
                <asp:BoundField DataField="CourseOfStudy" HeaderText="Course of Study" />
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlParticipantsDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT ApplicantId, LastName, FirstName, CourseOfStudy FROM Applicant WHERE ApplicantId LIKE @ApplicantId AND IFNULL(FirstName, '') LIKE @FirstName AND IFNULL(LastName, '') LIKE @LastName ORDER BY LastName, FirstName">
            <SelectParameters>
                <asp:Parameter Name="ApplicantId" />
                <asp:Parameter Name="FirstName" />
                <asp:Parameter Name="LastName" />
            </SelectParameters>
        </asp:SqlDataSource>
    </asp:Panel>
    <p><asp:Label ID="lblSelectedStudent" runat="server" /></p>
    <asp:Button ID="btnPrint" runat="server" Text="Print" CssClass="btn btn-info btn-xs" OnClick="btnPrint_Click" />
    <asp:Button ID="btnParticipantData" runat="server" Text="Show Participant Data Panel - p" CssClass="btn btn-info btn-xs" OnClick="btnParticipantData_Click" />
    <asp:Button ID="btnCaseNotes" runat="server" Text="Show Case Notes Panel - n" CssClass="btn btn-info btn-xs" OnClick="btnCaseNotes_Click" />
    <asp:Button ID="btnWorkHistory" runat="server" Text="Show Work History Panel - w" CssClass="btn btn-info btn-xs" OnClick="btnWorkHistory_Click" />
    <asp:Button ID="btnTranscript" runat="server" Text="Show Transcript Panel - t" CssClass="btn btn-info btn-xs" OnClick="btnTranscript_Click" />
    <asp:Button ID="btnCertificates" runat="server" Text="Show Certificates Panel - c" CssClass="btn btn-info btn-xs" OnClick="btnCertificates_Click" />

    <asp:Panel ID="pnlParticipantData" runat="server" Visible="false">
        <asp:FormView ID="fvParticipantData" runat="server" DataSourceID="SqlParticipantDataDS" DataKeyNames="ApplicantId" OnItemUpdating="fvParticipantData_ItemUpdating">
            <ItemTemplate>
                Student ID: <%# Eval("ApplicantId") %><br />
                Name: <%# Eval("LastName") %>, <%# Eval("FirstName") %><br />
                Training Location: <%# Eval("TrainingLocation") %><br />
                Enrollment Date: <%# Eval("EnrollmentDate", "{0:d}") %><br />
                Course of Study: <%# Eval("CourseOfStudy") %><br />
                In TAACCCT: <%# Eval("InTaaccctDescription") %><br />
                Exit Date: <asp:Label ID="lblExitDate" runat="server" Text='<%# Eval("ExitDate", "{0:d}") %>' /><br />
                Exit Reason: <asp:Label ID="lblExitReason" runat="server" Text='<%# Eval("ExitReasonDescription") %>' /><br />
                <asp:LinkButton ID="EditButton" runat="server" CommandName="Edit" Text="Edit" />
            </ItemTemplate>
            <EditItemTemplate>
                Student ID: <%# Eval("ApplicantId") %><br />
                Name: <%# Eval("LastName") %>, <%# Eval("FirstName") %><br />
                Exit Date: <asp:TextBox ID="ExitDateTextBox" runat="server" Text='<%# Eval("ExitDate", "{0:d}") %>' /><br />
                Exit Reason:
                <asp:DropDownList ID="ddlExitReason" runat="server" DataSourceID="SqlExitReasonDS" DataTextField="ExitReasonDescription" DataValueField="ExitReasonId"
                    AppendDataBoundItems="true" SelectedValue='<%# Eval("ExitReasonId") %>'>
                    <asp:ListItem Value="" Text="" />
                </asp:DropDownList><br />
                <asp:LinkButton ID="UpdateButton" runat="server" CommandName="Update" Text="Update" />
                <asp:LinkButton ID="CancelButton" runat="server" CommandName="Cancel" Text="Cancel" CausesValidation="false" />
            </EditItemTemplate>
        </asp:FormView>
        <asp:SqlDataSource ID="SqlParticipantDataDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT a.ApplicantId, a.FirstName, a.LastName, a.TrainingLocation, a.EnrollmentDate, a.CourseOfStudy, (SELECT YesNoDescription FROM YesNoLookUp WHERE YesNoId = a.InTaaccct) AS InTaaccctDescription, pp.ExitDate, NULLIF(pp.ExitReasonId, 0) AS ExitReasonId, er.ExitReasonDescription FROM Applicant a LEFT JOIN ProgramParticipation pp ON pp.ApplicantId = a.ApplicantId LEFT JOIN ExitReasonLookUp er ON er.ExitReasonId = pp.ExitReasonId WHERE a.ApplicantId = @ApplicantId"
            UpdateCommand="UPDATE Applicant SET DateModified = GETDATE() WHERE ApplicantId = @ApplicantId">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
        </asp:SqlDataSource>
        <asp:SqlDataSource ID="SqlYesNoDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT YesNoId, YesNoDescription FROM YesNoLookUp ORDER BY YesNoId" />
        <asp:SqlDataSource ID="SqlExitReasonDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT ExitReasonId, ExitReasonDescription FROM ExitReasonLookUp ORDER BY ExitReasonId" />
    </asp:Panel>

    <asp:Panel ID="pnlWorkHistory" runat="server" Visible="false">
        <asp:GridView ID="gvEmploymentRetention" runat="server" DataSourceID="SqlEmploymentRetentionDS" DataKeyNames="EmploymentRetentionId" AutoGenerateColumns="false"
            OnDataBound="gvEmploymentRetention_DataBound" OnRowEditing="gvEmploymentRetention_RowEditing"
            OnRowCancelingEdit="gvEmploymentRetention_RowCancelingEdit" OnRowUpdating="gvEmploymentRetention_RowUpdating">
            <Columns>
                <asp:CommandField ShowEditButton="true" />
                <asp:BoundField DataField="Employer" HeaderText="Employer" />
                <asp:CheckBoxField DataField="EmploymentVerified" HeaderText="Verified" />
                <asp:CheckBoxField DataField="RelatedEmployment" HeaderText="Related" />
                <asp:CheckBoxField DataField="FirstQuarter" HeaderText="1st Qtr" />
                <asp:CheckBoxField DataField="SecondQuarter" HeaderText="2nd Qtr" />
                <asp:CheckBoxField DataField="ThirdQuarter" HeaderText="3rd Qtr" />
                <asp:BoundField DataField="OccupationalCode" HeaderText="Occupation Code" />
                <asp:CheckBoxField DataField="CurrentPosition" HeaderText="Current Position" />
                <asp:BoundField DataField="HourlySalary" HeaderText="Hourly Salary" />
                <asp:TemplateField HeaderText="Advanced Position">
                    <ItemTemplate><asp:Label ID="lblAdvancedPosition" runat="server" Text='<%# Eval("AdvancedPosition", "{0:d}") %>' /></ItemTemplate>
                    <EditItemTemplate>
                        <asp:Label ID="lblAdvancedPosition" runat="server" Text='<%# Eval("AdvancedPosition", "{0:d}") %>' />
                        <asp:TextBox ID="txtAdvancedPosition" runat="server" Visible="false" Text='<%# Eval("AdvancedPosition", "{0:d}") %>' />
                        <ej:DatePicker ID="dtpAdvancedPosition" runat="server" />
                    </EditItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="AdvVerifiedCode" HeaderText="Adv. Verified By" ReadOnly="true" />
                <asp:BoundField DataField="DateModified" HeaderText="Modified" ReadOnly="true" DataFormatString="{0:d}" />
                <asp:TemplateField HeaderText="Start Date">
                    <ItemTemplate><asp:Label ID="lblEmploymentStart" runat="server" Text='<%# Eval("EmploymentStartDate", "{0:d}") %>' /></ItemTemplate>
                    <EditItemTemplate>
                        <asp:Label ID="lblEmploymentStartUpd" runat="server" Text='<%# Eval("EmploymentStartDate", "{0:d}") %>' />
                        <asp:TextBox ID="txtEmploymentStartUpd" runat="server" Visible="false" Text='<%# Eval("EmploymentStartDate", "{0:d}") %>' />
                        <ej:DatePicker ID="dtpEmploymentStartUpd" runat="server" />
                    </EditItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlEmploymentRetentionDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT er.*, (SELECT AdvVerifiedCodeDescription FROM AdvVerifiedCodeLookUp WHERE AdvVerifiedCodeId = er.AdvVerifiedCodeId) AS AdvVerifiedCode FROM EmploymentRetention er WHERE er.ApplicantId = @ApplicantId ORDER BY er.EmploymentStartDate"
            InsertCommand="INSERT INTO EmploymentRetention (ApplicantId, Employer, EmploymentVerified, RelatedEmployment, FirstQuarter, SecondQuarter, ThirdQuarter, OccupationalCode, CurrentPosition, HourlySalary, AdvancedPosition, EmploymentStartDate, AdvVerifiedCodeId, DateModified) VALUES (@ApplicantId, @Employer, @EmploymentVerified, @RelatedEmployment, @FirstQuarter, @SecondQuarter, @ThirdQuarter, @OccupationalCode, @CurrentPosition, @HourlySalary, @AdvancedPosition, @EmploymentStartDate, @AdvVerifiedCodeId, GETDATE())"
            UpdateCommand="UPDATE EmploymentRetention SET Employer = @Employer, EmploymentVerified = @EmploymentVerified, RelatedEmployment = @RelatedEmployment, FirstQuarter = @FirstQuarter, SecondQuarter = @SecondQuarter, ThirdQuarter = @ThirdQuarter, OccupationalCode = @OccupationalCode, CurrentPosition = @CurrentPosition, HourlySalary = @HourlySalary, AdvancedPosition = @AdvancedPosition, EmploymentStartDate = @EmploymentStartDate, DateModified = GETDATE() WHERE EmploymentRetentionId = @EmploymentRetentionId">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
            <InsertParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
                <asp:ControlParameter Name="Employer" ControlID="txtEmployer" PropertyName="Text" />
                <asp:ControlParameter Name="EmploymentVerified" ControlID="cbxVerified" PropertyName="Checked" Type="Boolean" />
                <asp:ControlParameter Name="RelatedEmployment" ControlID="cbxRelated" PropertyName="Checked" Type="Boolean" />
                <asp:ControlParameter Name="FirstQuarter" ControlID="cbx1stQtr" PropertyName="Checked" Type="Boolean" />
                <asp:ControlParameter Name="SecondQuarter" ControlID="cbx2ndQtr" PropertyName="Checked" Type="Boolean" />
                <asp:ControlParameter Name="ThirdQuarter" ControlID="cbx3rdQtr" PropertyName="Checked" Type="Boolean" />
                <asp:ControlParameter Name="OccupationalCode" ControlID="txtOccupationCode" PropertyName="Text" />
                <asp:ControlParameter Name="CurrentPosition" ControlID="cbxCurrentPosition" PropertyName="Checked" Type="Boolean" />
                <asp:ControlParameter Name="HourlySalary" ControlID="txtHourlySalary" PropertyName="Text" Type="Double" />
                <asp:ControlParameter Name="AdvancedPosition" ControlID="dtpAdvPosDate" PropertyName="Value" Type="DateTime" />
                <asp:ControlParameter Name="EmploymentStartDate" ControlID="dtpEmploymentStart" PropertyName="Value" Type="DateTime" />
                <asp:ControlParameter Name="AdvVerifiedCodeId" ControlID="ddlAdvVerifiedCode" PropertyName="SelectedValue" Type="Int32" />
            </InsertParameters>
            <UpdateParameters>
                <asp:Parameter Name="AdvancedPosition" Type="DateTime" />
                <asp:Parameter Name="EmploymentStartDate" Type="DateTime" />
            </UpdateParameters>
        </asp:SqlDataSource>
        <asp:Panel ID="pnlAddWorkHistory" runat="server" Visible="false">
            <asp:Label ID="Label5" runat="server" Text="Employer" /> <asp:TextBox ID="txtEmployer" runat="server" />
            <asp:CheckBox ID="cbxVerified" runat="server" Text="Verified" />
            <asp:CheckBox ID="cbxRelated" runat="server" Text="Related" /><br />
            <asp:Label ID="Label11" runat="server" Text="Quarters" />
            <asp:CheckBox ID="cbx1stQtr" runat="server" Text="1st" />
            <asp:CheckBox ID="cbx2ndQtr" runat="server" Text="2nd" />
            <asp:CheckBox ID="cbx3rdQtr" runat="server" Text="3rd" /><br />
            <asp:Label ID="Label10" runat="server" Text="Occupation Code" /> <asp:TextBox ID="txtOccupationCode" runat="server" />
            <asp:CheckBox ID="cbxCurrentPosition" runat="server" Text="Current Position" /><br />
            <asp:Label ID="Label7" runat="server" Text="Hourly Salary" /> <asp:TextBox ID="txtHourlySalary" runat="server" /><br />
            <asp:Label ID="Label13" runat="server" Text="Advanced Position Date" /> <ej:DatePicker ID="dtpAdvPosDate" runat="server" /><br />
            <asp:Label ID="Label6" runat="server" Text="Employment Start Date" /> <ej:DatePicker ID="dtpEmploymentStart" runat="server" /><br />
            <asp:Label ID="lblAdvVerifiedCode" runat="server" Text="Advanced Position Verified By" />
            <asp:DropDownList ID="ddlAdvVerifiedCode" runat="server" DataSourceID="SqlAdvVerifiedCodeDS" DataTextField="AdvVerifiedCodeDescription" DataValueField="AdvVerifiedCodeId"
                AppendDataBoundItems="true">
                <asp:ListItem Value="" Text="" />
            </asp:DropDownList>
            <asp:SqlDataSource ID="SqlAdvVerifiedCodeDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
                ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
                SelectCommand="SELECT AdvVerifiedCodeId, AdvVerifiedCodeDescription FROM AdvVerifiedCodeLookUp ORDER BY AdvVerifiedCodeId" />
        </asp:Panel>
        <asp:Button ID="btnAddWorkHistory" runat="server" Text="Add New Work History" OnClick="btnAddWorkHistory_Click" />
        <asp:Button ID="btnCancelAddWorkHistory" runat="server" Text="Cancel" Visible="false" OnClick="btnCancelAddWorkHistory_Click" />
        <asp:Label ID="lblWorkHistoryError" runat="server" ForeColor="Red" EnableViewState="false" />
    </asp:Panel>

    <asp:Panel ID="pnlCaseNotes" runat="server" Visible="false">
        <asp:Panel ID="pnlAddCaseNotes" runat="server" Visible="false">
            <asp:Label ID="Label3" runat="server" Text="Case Note" /> <asp:TextBox ID="txtCaseNote" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><br />
            <asp:Label ID="Label2" runat="server" Text="Date" /> <ej:DatePicker ID="dtpLogDateTime" runat="server" />
            <asp:Label ID="Label4" runat="server" Text="Coach" />
            <asp:DropDownList ID="ddlCoachs" runat="server" DataSourceID="SqlCoachsDS" DataTextField="Name" DataValueField="UsersId"
                AutoPostBack="true" OnSelectedIndexChanged="ddlCoachs_SelectedIndexChanged" />
            <asp:SqlDataSource ID="SqlCoachsDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
                ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
                SelectCommand="SELECT '' AS UsersId, '' AS Name UNION ALL SELECT UsersId, FirstName || ' ' || LastName FROM Users ORDER BY Name" />
        </asp:Panel>
        <asp:Button ID="btnAddCaseNotes" runat="server" Text="Add New Case Note" OnClick="btnAddCaseNotes_Click" />
        <asp:Button ID="btnCancelAddCaseNotes" runat="server" Text="Cancel" Visible="false" OnClick="btnCancelAddCaseNotes_Click" />
        <asp:GridView ID="gvCaseNotes" runat="server" DataSourceID="SqlCaseNotesDS" DataKeyNames="CaseLogId" AutoGenerateColumns="false" OnRowEditing="gvCaseNotes_RowEditing">
            <Columns>
                <asp:CommandField ShowEditButton="true" />
                <asp:TemplateField HeaderText="Case Note">
                    <ItemTemplate><%# Eval("CaseLogNote") %></ItemTemplate>
                    <EditItemTemplate><asp:TextBox ID="txtCaseLogNote" runat="server" TextMode="MultiLine" Rows="4" Columns="60" Text='<%# Bind("CaseLogNote") %>' /></EditItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="CaseLogDate" HeaderText="Date" DataFormatString="{0:d}" ApplyFormatInEditMode="true" />
                <asp:BoundField DataField="CoachInitials" HeaderText="Coach" ReadOnly="true" />
                <asp:TemplateField HeaderText="Last Edited By">
                    <ItemTemplate><%# Eval("LastEditCoach") %></ItemTemplate>
                    <EditItemTemplate>
                        <asp:DropDownList ID="ddlLastEditCoach" runat="server" DataSourceID="SqlCoachsDS2" DataTextField="Name" DataValueField="UsersId" SelectedValue='<%# Bind("LastEditCoach") %>' />
                    </EditItemTemplate>
                </asp:TemplateField>
                <asp:BoundField DataField="LastEditDate" HeaderText="Last Edited" ReadOnly="true" DataFormatString="{0:d}" />
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlCaseNotesDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT CaseLogId, CaseLogNote, CaseLogDate, CoachInitials, LastEditCoach, LastEditDate FROM CaseLog WHERE ApplicantId = @ApplicantId ORDER BY CaseLogDate DESC, CaseLogId DESC"
            InsertCommand="INSERT INTO CaseLog (ApplicantId, CaseLogNote, CaseLogDate, CoachInitials, LastEditCoach, LastEditDate) VALUES (@ApplicantId, @CaseLogNote, @CaseLogDate, @CoachInitials, @CoachInitials, GETDATE())"
            UpdateCommand="UPDATE CaseLog SET CaseLogNote = @CaseLogNote, CaseLogDate = @CaseLogDate, LastEditCoach = @LastEditCoach, LastEditDate = GETDATE() WHERE CaseLogId = @CaseLogId">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
            <InsertParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
                <asp:ControlParameter Name="CaseLogNote" ControlID="txtCaseNote" PropertyName="Text" />
                <asp:ControlParameter Name="CaseLogDate" ControlID="dtpLogDateTime" PropertyName="Value" Type="DateTime" />
                <asp:ControlParameter Name="CoachInitials" ControlID="ddlCoachs" PropertyName="SelectedValue" ConvertEmptyStringToNull="false" />
            </InsertParameters>
            <UpdateParameters>
                <asp:Parameter Name="CaseLogDate" Type="DateTime" />
                <asp:Parameter Name="LastEditCoach" ConvertEmptyStringToNull="false" />
            </UpdateParameters>
        </asp:SqlDataSource>
        <asp:SqlDataSource ID="SqlCoachsDS2" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT '' AS UsersId, '' AS Name UNION ALL SELECT UsersId, FirstName || ' ' || LastName FROM Users ORDER BY Name" />
    </asp:Panel>

    <asp:Panel ID="pnlTranscript" runat="server" Visible="false">
        <asp:GridView ID="gvTranscript" runat="server" DataSourceID="SqlTranscriptDS" EmptyDataText="No transcript." />
        <asp:SqlDataSource ID="SqlTranscriptDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT at.CoursesId AS Course, cl.CoursesDescription AS Description, at.TermId AS Term, g.GradeDescription AS Grade FROM ApplicantTranscript at LEFT JOIN CoursesLookUp cl ON cl.Course = substr(at.CoursesId, 1, 6) LEFT JOIN CourseGradeLookUp g ON g.CourseGradeId = at.GradeId WHERE at.ApplicantId = @ApplicantId ORDER BY at.TermId, at.CoursesId">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
        </asp:SqlDataSource>
        <asp:GridView ID="gvTestScores" runat="server" DataSourceID="SqlTestScoresDS" EmptyDataText="No test scores." />
        <asp:SqlDataSource ID="SqlTestScoresDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT TermId AS Term, Com_P_Alg, Com_Alg, Com_C_Alg, Com_Trig, Com_Read, Com_Write, Com_CIS, Com_OAS FROM ApplicantTestScores WHERE ApplicantId = @ApplicantId ORDER BY TermId">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
        </asp:SqlDataSource>
    </asp:Panel>

    <asp:Panel ID="pnlCertificates" runat="server" Visible="false">
        <asp:Panel ID="pnlAddCertificates" runat="server" Visible="false">
            <asp:GridView ID="gvCertificates" runat="server" DataSourceID="SqlCredentialNameDS" />
            <asp:SqlDataSource ID="SqlCredentialNameDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
                ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
                SelectCommand="SELECT CredentialNameId, CredentialNameDescription, CredentialNotes FROM CredentialNameLookUp WHERE Active = 1 ORDER BY RowOrder, CredentialNameDescription" />
            <asp:SqlDataSource ID="SqlCredentialTypeDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
                ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
                SelectCommand="SELECT CredentialTypeId, CredentialTypeDescription FROM CredentialTypeLookUp ORDER BY CredentialTypeId" />
            <asp:Label ID="Label8" runat="server" Text="Certificate Name" /> <asp:TextBox ID="txtCredentialNameDescription" runat="server" />
            <asp:Label ID="Label15" runat="server" Text="Notes" /> <asp:TextBox ID="txtCredentialNotes" runat="server" />
            <asp:Label ID="Label14" runat="server" Text="Type" />
            <asp:DropDownList ID="ddlCredentialTypeId" runat="server" DataSourceID="SqlCredentialTypeDS" DataTextField="CredentialTypeDescription" DataValueField="CredentialTypeId" />
        </asp:Panel>
        <asp:GridView ID="gvAppCertificates" runat="server" DataSourceID="SqlCertificatesDS" AutoGenerateColumns="false" EmptyDataText="No certificates.">
            <Columns>
                <asp:BoundField DataField="Certificate" HeaderText="Certificate" />
                <asp:BoundField DataField="DateAttained" HeaderText="Date Attained" DataFormatString="{0:d}" />
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlCertificatesDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT cnl.CredentialNameDescription AS Certificate, ac.DateAttained FROM ApplicantCredential ac LEFT JOIN CredentialNameLookUp cnl ON cnl.CredentialNameId = ac.CredentialNameId WHERE ac.ApplicantId = @ApplicantId ORDER BY ac.DateAttained">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
        </asp:SqlDataSource>
        <asp:Panel ID="pnlAddAppCertificates" runat="server" Visible="false">
            <asp:Label ID="Label9" runat="server" Text="Date Attained" /> <ej:DatePicker ID="dtpCertificate" runat="server" />
            <asp:Label ID="Label12" runat="server" Text="Certificate" />
            <asp:DropDownList ID="ddlCredentialName" runat="server" DataSourceID="SqlCredentialNameDS" DataTextField="CredentialNameDescription" DataValueField="CredentialNameId" />
        </asp:Panel>
        <asp:Button ID="btnAddAppCertificate" runat="server" Text="Add New Certificate for Applicant" OnClick="btnAddAppCertificate_Click" />
        <asp:Button ID="btnCancelAddAppCertificate" runat="server" Text="Cancel" Visible="false" OnClick="btnCancelAddAppCertificate_Click" />
        <asp:Button ID="btnAddCertificate" runat="server" Text="Add/Edit List of Certificates" OnClick="btnAddCertificate_Click" />
        <asp:Button ID="btnCancelAddCertificate" runat="server" Text="Cancel" Visible="false" OnClick="btnCancelAddAppCertificate_Click" />
        <asp:GridView ID="gvCertificatesWS" runat="server" DataSourceID="SqlCertificatesWSDS" AutoGenerateColumns="false" EnableViewState="false">
            <Columns>
                <asp:BoundField DataField="IAM" HeaderText="IAM" />
                <asp:BoundField DataField="PLC" HeaderText="PLC" />
                <asp:BoundField DataField="IEC" HeaderText="IEC" />
                <asp:BoundField DataField="IMC" HeaderText="IMC" />
                <asp:BoundField DataField="Credentials" HeaderText="Other Credentials" />
            </Columns>
        </asp:GridView>
        <asp:SqlDataSource ID="SqlCertificatesWSDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
            ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
            SelectCommand="SELECT ac.ApplicantId, MAX(CASE WHEN ac.CredentialNameId = 1 THEN ac.DateAttained END) AS IAM, MAX(CASE WHEN ac.CredentialNameId = 2 THEN ac.DateAttained END) AS PLC, MAX(CASE WHEN ac.CredentialNameId = 3 THEN ac.DateAttained END) AS IEC, MAX(CASE WHEN ac.CredentialNameId = 4 THEN ac.DateAttained END) AS IMC, group_concat(CASE WHEN ac.CredentialNameId &gt; 4 THEN cnl.CredentialNameDescription END, ', ') AS Credentials FROM ApplicantCredential ac LEFT JOIN CredentialNameLookUp cnl ON cnl.CredentialNameId = ac.CredentialNameId WHERE ac.ApplicantId = @ApplicantId GROUP BY ac.ApplicantId">
            <SelectParameters>
                <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
            </SelectParameters>
        </asp:SqlDataSource>
    </asp:Panel>
</asp:Content>
