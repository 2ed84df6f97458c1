/*
 * Exercises the participant search page and the panels it opens once a participant is selected:
 * participant data, case notes, work history, transcript and certificates. Each test creates its
 * own applicant through Site.NewApplicant and finds and selects it with Selected. It then drives
 * the panel by button clicks and postbacks and checks both the rendered grids and labels and the
 * rows the page stored. One WebForm carries its cookies and form fields from each step to the
 * next, so a test's steps must run in the order written.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Xunit;

namespace dravavio.Tests
{
    public class ParticipantPageTests
    {
        /// <summary>A new participant, found by the page's search and selected.</summary>
        private static WebForm Selected(out string id)
        {
            // The random last name keeps the applicant apart from others; the search itself is by
            // id.
            id = Site.NewApplicant("Sel" + Guid.NewGuid().ToString("N").Substring(0, 8), "Pat");
            return Selected(id);
        }

        private static WebForm Selected(string id)
        {
            var page = new WebForm("Searches/EditParticipantData.aspx");
            page.Click("btnSearch", "txtStudentID", id);
            // Select$0 picks the first grid row, so this relies on the id search returning the new
            // applicant in that row.
            page.Post("gvParticipant", "Select$0");
            return page;
        }

        private static string Stored(string sql, string id)
        {
            return Site.Scalar(sql, new SqlParameter("@id", id));
        }

        [Fact]
        public void SearchMatchesPartsOfNamesAndSelectionOpensThePanelButtons()
        {
            string last = "Srch" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string ann = Site.NewApplicant(last, "Annabel");
            string bob = Site.NewApplicant(last, "Bob");
            var page = new WebForm("Searches/EditParticipantData.aspx");
            Assert.Equal("No student is selected", page.Text("lblSelectedStudent"));
            // Before any selection the panel buttons render disabled; the regex reads the first
            // input tag that mentions btnCaseNotes.
            Assert.Contains("disabled", Regex.Match(page.Html, "<input[^>]*btnCaseNotes[^>]*>").Value);

            // Both fields are partial: last.Substring(2) drops "Sr", and "nab" sits inside
            // "Annabel". The search is expected to match inside names and to leave Bob out.
            page.Click("btnSearch", "txtLastName", last.Substring(2), "txtFirstName", "nab");
            Assert.Contains(ann, page.Grid("gvParticipant"));
            Assert.DoesNotContain(bob, page.Grid("gvParticipant"));

            page.Post("gvParticipant", "Select$0");
            // For an id such as N12345678 the label ends with "- 345678", the id without its first
            // three characters.
            Assert.Equal("The selected student is " + last + " Annabel - " + ann.Substring(3), page.Text("lblSelectedStudent"));
            Assert.DoesNotContain("disabled", Regex.Match(page.Html, "<input[^>]*btnCaseNotes[^>]*>").Value);
        }

        [Fact]
        public void ParticipantDataSavesExitDateAndReason()
        {
            string id;
            var page = Selected(out id);
            page.Click("btnParticipantData");
            // The edit button puts the data view into edit mode; only then can UpdateButton be
            // posted with the new values.
            page.Post("EditButton");

            page.Post("UpdateButton", "", "ExitDateTextBox", "05/06/2016", "ddlExitReason", "2");

            // The label shows the date without leading zeros, while the table stores it as
            // yyyy-MM-dd alongside the reason id.
            Assert.Equal("5/6/2016", page.Text("lblExitDate"));
            Assert.Equal("Obtained employment", page.Text("lblExitReason"));
            Assert.Equal("2016-05-06|2", Stored("SELECT ExitDate || '|' || ExitReasonId FROM ProgramParticipation WHERE ApplicantId = @id", id));
        }

        [Fact]
        public void ExitDateThatIsNotADateClearsTheExit()
        {
            string id;
            var page = Selected(out id);
            page.Click("btnParticipantData");
            page.Post("EditButton");

            page.Post("UpdateButton", "", "ExitDateTextBox", "soon", "ddlExitReason", "2");

            Assert.Equal("", page.Text("lblExitDate"));
            // IFNULL returns ExitReasonId only when ExitDate is null. A result of 0 therefore
            // means the date was cleared and the reason set to 0, although 2 was posted.
            Assert.Equal("0", Stored("SELECT IFNULL(ExitDate, ExitReasonId) FROM ProgramParticipation WHERE ApplicantId = @id", id));

            page.Post("EditButton");
            // A valid date after the cleared one shows that the edit still works afterwards.
            page.Post("UpdateButton", "", "ExitDateTextBox", "05/06/2016", "ddlExitReason", "2");
            Assert.Equal("Obtained employment", page.Text("lblExitReason"));
        }

        [Fact]
        public void CaseNoteIsAddedAndEdited()
        {
            // OR IGNORE lets the coach row be added on every run without failing once it exists,
            // so JD is available in ddlCoachs.
            Site.Sql("INSERT OR IGNORE INTO Users VALUES ('JD', 'Jane', 'Doe')");
            string id;
            var page = Selected(out id);
            page.Click("btnCaseNotes");
            // The first click opens the add form; the second click, sent with field values, saves
            // the note.
            page.Click("btnAddCaseNotes");

            page.Click("btnAddCaseNotes", "txtCaseNote", "Called about the job", "dtpLogDateTime", "03/04/2016", "ddlCoachs", "JD");
            Assert.Contains("<td>Called about the job</td><td>3/4/2016</td><td>JD</td>", page.Grid("gvCaseNotes"));

            page.Post("gvCaseNotes", "Edit$0");
            // The edited row's controls share a naming prefix. It is cut from the full name of
            // txtCaseLogNote so that the row's ctl00 and ctl03 controls can be named.
            string prefix = page.Name("txtCaseLogNote").Replace("$txtCaseLogNote", "");
            page.Post(prefix + "$ctl00", "", prefix + "$txtCaseLogNote", "Visited the employer", prefix + "$ctl03", "04/05/2016");

            // The coach is not posted in the edit, and the test expects JD to stay.
            Assert.Equal("Visited the employer|2016-04-05 00:00:00|JD", Stored("SELECT CaseLogNote || '|' || CaseLogDate || '|' || CoachInitials FROM CaseLog WHERE ApplicantId = @id", id));
        }

        [Fact]
        public void WorkHistoryIsAddedAndItsStartDateEdited()
        {
            string id;
            var page = Selected(out id);
            page.Click("btnWorkHistory");
            page.Click("btnAddWorkHistory");
            page.Click("btnAddWorkHistory", "txtEmployer", "Widget Co", "txtHourlySalary", "$18.50");
            // A salary written with a dollar sign is refused, and the employer that was entered
            // stays in the re-rendered form.
            Assert.Contains("The work history could not be saved.", page.Html);
            Assert.Equal("Widget Co", page.Fields[page.Name("txtEmployer")]);

            // cbx2ndQtr must be passed because an unchecked box is left out of Fields and would
            // not be posted. FirstQuarter is not sent and is stored as 0.
            page.Click("btnAddWorkHistory", "txtEmployer", "Widget Co", "cbx2ndQtr", "on", "txtHourlySalary", "18.5", "dtpEmploymentStart", "02/03/2017", "ddlAdvVerifiedCode", "1");
            Assert.Contains("Widget Co", page.Grid("gvEmploymentRetention"));
            Assert.Equal("Widget Co|0|1|18.5|2017-02-03 00:00:00", Stored("SELECT Employer || '|' || FirstQuarter || '|' || SecondQuarter || '|' || HourlySalary || '|' || EmploymentStartDate FROM EmploymentRetention WHERE ApplicantId = @id", id));

            page.Post("gvEmploymentRetention", "Edit$0");
            // The edit textbox shows the start date zero-padded as MM/dd/yyyy.
            Assert.Equal("02/03/2017", page.Fields[page.Name("dtpEmploymentStartUpd")]);
            string prefix = page.Name("dtpEmploymentStartUpd").Replace("$dtpEmploymentStartUpd", "");
            page.Post(prefix + "$ctl00", "", prefix + "$dtpEmploymentStartUpd", "06/07/2018", prefix + "$dtpAdvancedPosition", "01/02/2019");

            // SecondQuarter stays 1 because the checked box in the edited row is carried in Fields
            // and posted with the update.
            Assert.Equal("2018-06-07 00:00:00|2019-01-02 00:00:00|1", Stored("SELECT EmploymentStartDate || '|' || AdvancedPosition || '|' || SecondQuarter FROM EmploymentRetention WHERE ApplicantId = @id", id));
        }

        [Fact]
        public void TranscriptShowsCoursesGradesAndTestScores()
        {
            string id;
            var page = Selected(out id);
            // The course lookup row supplies the description that gvTranscript is expected to show
            // beside section WLD101-02, with grade id 2 shown as B.
            Site.Sql("INSERT INTO CoursesLookUp (Course, CoursesDescription, CreditHours) VALUES ('WLD101', 'Welding I', 3)");
            Site.Sql("INSERT INTO ApplicantTranscript (ApplicantId, CoursesId, TermId, GradeId) VALUES (@id, 'WLD101-02', '201530', 2)", new SqlParameter("@id", id));
            Site.Sql("INSERT INTO ApplicantTestScores (ApplicantId, TermId, Com_Alg, Com_Read) VALUES (@id, '201520', 55, 80)", new SqlParameter("@id", id));

            page.Click("btnTranscript");

            Assert.Contains("<td>WLD101-02</td><td>Welding I</td><td>201530</td><td>B</td>", page.Grid("gvTranscript"));
            // The test-score row is expected to list its term, then &nbsp; for a column given no
            // value, then 55 from Com_Alg.
            Assert.Contains("<td>201520</td><td>&nbsp;</td><td>55</td>", page.Grid("gvTestScores"));
        }

        [Fact]
        public void CertificatesAreAddedForTheParticipantAndToTheList()
        {
            string id;
            var page = Selected(out id);
            string name = "Cert" + Guid.NewGuid().ToString("N").Substring(0, 6);
            page.Click("btnCertificates");
            page.Click("btnAddAppCertificate");
            // Credential name id 2 is expected to display as PLC, with the date written as
            // M/d/yyyy.
            page.Click("btnAddAppCertificate", "dtpCertificate", "07/08/2016", "ddlCredentialName", "2");
            Assert.Contains("<td>PLC</td><td>7/8/2016</td>", page.Grid("gvAppCertificates"));

            page.Click("btnAddCertificate");
            // The apostrophe in the notes checks that the value is stored exactly as typed.
            page.Click("btnAddCertificate", "txtCredentialNameDescription", name, "txtCredentialNotes", "O'Neil", "ddlCredentialTypeId", "1");
            Assert.Equal("O'Neil", Site.Scalar("SELECT CredentialNotes FROM CredentialNameLookUp WHERE CredentialNameDescription = @name", new SqlParameter("@name", name)));

            page.Click("btnAddAppCertificate");
            // The database assigns the new credential's id, so the test reads it from the
            // credential's option in the dropdown.
            string nameId = Regex.Match(page.Html, "<option value=\"(\\d+)\">" + name + "<").Groups[1].Value;
            page.Click("btnAddAppCertificate", "dtpCertificate", "09/10/2016", "ddlCredentialName", nameId);

            Assert.Contains("<td>" + name + "</td><td>9/10/2016</td>", page.Grid("gvAppCertificates"));
            Assert.Contains("<td>&nbsp;</td><td>2016-07-08</td><td>&nbsp;</td><td>&nbsp;</td><td>" + name + "</td>", page.Grid("gvCertificatesWS"));

            string other = Site.NewApplicant("Other", "Pat");
            Site.Sql("INSERT INTO ApplicantCredential (ApplicantId, CredentialNameId, DateAttained) VALUES (@id, 3, '2016-04-20')", new SqlParameter("@id", other));
            // The test leaves the panel through btnCertificates and btnSearchPanel, then searches
            // for the second applicant and selects it the same way.
            page.Click("btnCertificates");
            page.Click("btnSearchPanel");
            page.Click("btnSearch", "txtStudentID", other);
            page.Post("gvParticipant", "Select$0");
            page.Click("btnCertificates");
            // gvCertificatesWS is expected to follow the selected participant: it shows the other
            // applicant's date and not the first applicant's.
            Assert.Contains("<td>2016-04-20</td>", page.Grid("gvCertificatesWS"));
            Assert.DoesNotContain("2016-07-08", page.Grid("gvCertificatesWS"));
        }
    }
}
