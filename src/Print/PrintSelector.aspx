<%@ Page Title="Print" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="PrintSelector.aspx.cs" Inherits="dravavio.Print.PrintSelector" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Print</h2>
    <p><asp:Label ID="lblParticipant" runat="server" /></p>
    <asp:Panel ID="pnlSections" runat="server">
        <asp:CheckBoxList ID="cblSections" runat="server">
            <asp:ListItem Value="ParticipantData" Text="Participant Data" />
            <asp:ListItem Value="CaseNotes" Text="Case Notes" />
            <asp:ListItem Value="WorkHistory" Text="Work History" />
            <asp:ListItem Value="Transcript" Text="Transcript" />
            <asp:ListItem Value="Certificates" Text="Certificates" />
        </asp:CheckBoxList>
        <asp:Button ID="btnPrint" runat="server" Text="Print" OnClick="btnPrint_Click" />
    </asp:Panel>
    <p><a href="../Searches/EditParticipantData.aspx">Back to Participants</a></p>
</asp:Content>
