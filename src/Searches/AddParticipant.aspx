<%@ Page Title="Add Participant" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="AddParticipant.aspx.cs" Inherits="dravavio.Searches.AddParticipant" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Participant</h2>
    <asp:DetailsView ID="dvParticipant" runat="server" DataSourceID="SqlParticipantDS" DataKeyNames="ApplicantId" AutoGenerateRows="false" DefaultMode="Insert">
        <Fields>
            <asp:BoundField DataField="ApplicantId" HeaderText="Student ID" ReadOnly="true" />
            <asp:BoundField DataField="LastName" HeaderText="Last Name" />
            <asp:BoundField DataField="FirstName" HeaderText="First Name" />
            <asp:BoundField DataField="TrainingLocation" HeaderText="Training Location" />
            <asp:BoundField DataField="EnrollmentDate" HeaderText="Enrollment Date" DataFormatString="{0:d}" />
            <asp:BoundField DataField="CourseOfStudy" HeaderText="Course of Study" />
            <asp:TemplateField HeaderText="In TAACCCT">
                <EditItemTemplate>
                    <asp:DropDownList ID="ddlInTaaccct" runat="server" DataSourceID="SqlYesNoDS" DataTextField="YesNoDescription" DataValueField="YesNoId"
                        AppendDataBoundItems="true" SelectedValue='<%# Bind("InTaaccct") %>'>
                        <asp:ListItem Value="" Text="" />
                    </asp:DropDownList>
                </EditItemTemplate>
                <InsertItemTemplate>
                    <asp:DropDownList ID="ddlInTaaccct" runat="server" DataSourceID="SqlYesNoDS" DataTextField="YesNoDescription" DataValueField="YesNoId"
                        AppendDataBoundItems="true" SelectedValue='<%# Bind("InTaaccct") %>'>
                        <asp:ListItem Value="" Text="" />
                    </asp:DropDownList>
                </InsertItemTemplate>
            </asp:TemplateField>
            <asp:CommandField ShowInsertButton="true" ShowEditButton="true" ShowCancelButton="false" />
        </Fields>
    </asp:DetailsView>
    <asp:SqlDataSource ID="SqlParticipantDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT ApplicantId, LastName, FirstName, TrainingLocation, EnrollmentDate, CourseOfStudy, InTaaccct FROM Applicant WHERE ApplicantId = @ApplicantId"
        InsertCommand="INSERT INTO Applicant (ApplicantId, LastName, FirstName, TrainingLocation, EnrollmentDate, CourseOfStudy, InTaaccct, DateModified) VALUES (@ApplicantId, @LastName, @FirstName, @TrainingLocation, @EnrollmentDate, @CourseOfStudy, @InTaaccct, GETDATE())"
        UpdateCommand="UPDATE Applicant SET LastName = @LastName, FirstName = @FirstName, TrainingLocation = @TrainingLocation, EnrollmentDate = @EnrollmentDate, CourseOfStudy = @CourseOfStudy, InTaaccct = @InTaaccct, DateModified = GETDATE() WHERE ApplicantId = @ApplicantId">
        <SelectParameters>
            <asp:SessionParameter Name="ApplicantId" SessionField="ApplicantId" />
        </SelectParameters>
        <InsertParameters>
            <asp:Parameter Name="EnrollmentDate" Type="DateTime" />
        </InsertParameters>
        <UpdateParameters>
            <asp:Parameter Name="EnrollmentDate" Type="DateTime" />
        </UpdateParameters>
    </asp:SqlDataSource>
    <asp:SqlDataSource ID="SqlYesNoDS" runat="server" ConnectionString="<%$ ConnectionStrings:CaseManaConnectionString %>"
        ProviderName="<%$ ConnectionStrings:CaseManaConnectionString.ProviderName %>"
        SelectCommand="SELECT YesNoId, YesNoDescription FROM YesNoLookUp ORDER BY YesNoId" />
    <p><a href="EditParticipantData.aspx">Back to Participants</a></p>
</asp:Content>
