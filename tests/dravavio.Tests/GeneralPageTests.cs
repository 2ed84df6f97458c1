/*
 * Drives General.aspx through a WebForm client, clicking buttons and posting grid events. It
 * checks what the grids, labels and PDFs show against rows set up with Site. FillUsers resets the
 * Users table to 25 known rows for the browsing tests. ApplicantWithCaseManager creates an
 * applicant with a case manager row and an optional wage, which places it in one of the employment
 * lists. Each Click or Post acts on the page the previous call left, so the order of steps within
 * a test matters.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace dravavio.Tests
{
    public class GeneralPageTests
    {
        /// <summary>Fills the Users table with 25 rows, U00..U24, whose last names sort in the same order.</summary>
        private static void FillUsers()
        {
            // Clearing the table first makes the total exactly 25, whatever rows other tests left.
            Site.Sql("DELETE FROM Users");
            for (int i = 0; i < 25; i++)
            {
                // D2 pads the number to two digits (U00 to U24, L00 to L24), so sorting the names
                // as text matches their numeric order.
                Site.Sql("INSERT INTO Users VALUES (@id, 'F', @last)", new SqlParameter("@id", "U" + i.ToString("D2")), new SqlParameter("@last", "L" + i.ToString("D2")));
            }
        }

        private static string[] UsersShown(WebForm page)
        {
            // Collects the last names in the order gvBrowse renders them, by matching cells whose
            // text is L followed by two digits.
            return Regex.Matches(page.Grid("gvBrowse"), "<td>(L\\d\\d)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string ApplicantWithCaseManager(int incumbent, double? wage)
        {
            string id = Site.NewApplicant("Employment", "List");
            // incumbent uses the YesNo values, 1 yes and 2 no, with 0 for neither.
            Site.Sql("INSERT INTO ApplicantCaseManager (CaseManagerId, ApplicantId, Incumbent) VALUES ('JD', @id, @incumbent)",
                new SqlParameter("@id", id), new SqlParameter("@incumbent", incumbent));
            if (wage != null)
            {
                // A wage adds one Acme job starting 2015-01-01, and null leaves the applicant with
                // no job row.
                Site.Sql("INSERT INTO EmploymentRetention (ApplicantId, Employer, HourlySalary, EmploymentStartDate) VALUES (@id, 'Acme', @wage, '2015-01-01')",
                    new SqlParameter("@id", id), new SqlParameter("@wage", wage));
            }
            return id;
        }

        [Fact]
        public void DisplayShowsTotalRecordsOrThatTheTableIsEmpty()
        {
            Site.Sql("DELETE FROM Users");
            var page = new WebForm("General.aspx");

            // After the button name come name and value pairs posted with it, here choosing Users
            // in ddlTable.
            page.Click("btnDisplay", "ddlTable", "Users");
            Assert.Equal("The Users table is empty.", page.Text("lblNoRecords"));

            FillUsers();
            page.Click("btnDisplay", "ddlTable", "Users");
            Assert.Equal("Total Records:  25", page.Text("lblRecords"));
            // Once records are found, the empty-table label is not rendered, so Text gives null
            // instead of the old message.
            Assert.Null(page.Text("lblNoRecords"));
        }

        [Fact]
        public void SortFlipsOnEachClickAndPagingKeepsTheOrder()
        {
            FillUsers();
            var page = new WebForm("General.aspx");
            page.Click("btnDisplay", "ddlTable", "Users");

            // The first click on LastName sorts ascending (L00 first), and the second sorts
            // descending (L24 first). Page 2 then holds L04 to L00. Of the 25 rows, 20 are on page
            // one and the last five on page two, still in descending order.
            page.Post("gvBrowse", "Sort$LastName");
            Assert.Equal("L00", UsersShown(page).First());
            page.Post("gvBrowse", "Sort$LastName");
            Assert.Equal("L24", UsersShown(page).First());
            page.Post("gvBrowse", "Page$2");
            Assert.Equal(new[] { "L04", "L03", "L02", "L01", "L00" }, UsersShown(page));
        }

        [Fact]
        public void PrintSetUpListsColumnsAndPrintSendsThemAsPdf()
        {
            FillUsers();
            var page = new WebForm("General.aspx");
            page.Click("btnDisplay", "ddlTable", "Users");
            page.Click("btnPrintSetUp");
            // Print set-up must list the displayed table's columns as options to choose from.
            Assert.Contains("<option value=\"LastName\">LastName</option>", page.Html);

            page.Click("btnPrint");
            // With no column chosen, Print sends no PDF, so PdfTitle is null. Choosing LastName
            // gives a PDF titled after the table.
            Assert.Null(page.PdfTitle());

            page.Click("btnPrint", "lbxColumnNames", "LastName");
            Assert.Equal("Users Table Records", page.PdfTitle());
        }

        [Fact]
        public void EmploymentRadioListShowsOneListAtATime()
        {
            // One applicant for each employment list: incumbent not given, not incumbent with a
            // wage, and incumbent with no wage.
            string notSpecified = ApplicantWithCaseManager(0, null);
            string notIncumbentWithWage = ApplicantWithCaseManager(2, 12.5);
            string incumbentNoWage = ApplicantWithCaseManager(1, null);
            var page = new WebForm("General.aspx");
            Assert.Contains(notSpecified, page.Grid("gvIncumbent"));

            // A post with an empty target only changes rblEmployment. Each choice shows its own
            // grid and leaves the others empty.
            page.Post("", "", "rblEmployment", "2");
            Assert.Contains(notIncumbentWithWage, page.Grid("GridView1"));
            Assert.Equal("", page.Grid("gvIncumbent"));

            page.Post("", "", "rblEmployment", "3");
            Assert.Contains(incumbentNoWage, page.Grid("GridView2"));
            // GridView2 lists incumbents with no wage, so the not-incumbent applicant with a wage
            // must be absent.
            Assert.DoesNotContain(notIncumbentWithWage, page.Grid("GridView2"));
            Assert.Equal("", page.Grid("GridView1"));
        }

        [Fact]
        public void EditedIncumbentAndWageAreSaved()
        {
            string id = ApplicantWithCaseManager(0, 11);
            Site.Sql("UPDATE ApplicantCaseManager SET EducationReportingId = 4 WHERE ApplicantId = @id", new SqlParameter("@id", id));
            // The edit must change only this later Hydro job's wage, leaving the Acme wage of 11
            // and EducationReportingId 4 as they are.
            Site.Sql("INSERT INTO EmploymentRetention (ApplicantId, Employer, HourlySalary, EmploymentStartDate) VALUES (@id, 'Hydro', 12.5, '2018-08-01')", new SqlParameter("@id", id));
            var page = new WebForm("General.aspx");
            // The applicant's index among the grid's links becomes the row number for the Edit$
            // event.
            int row = Regex.Matches(page.Grid("gvIncumbent"), ">(N\\d+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToList().IndexOf(id);

            page.Post("gvIncumbent", "Edit$" + row);
            // The edit row's controls share one name prefix, which is taken from ddlIncumbent's
            // posted name.
            string prefix = page.Name("ddlIncumbent").Replace("$ddlIncumbent", "");
            // The first update posts no incumbent and an empty value for $ctl00. The page must
            // still answer OK and keep the applicant listed.
            page.Post(prefix + "$ctl01", "", prefix + "$ctl00", "");
            Assert.Equal(System.Net.HttpStatusCode.OK, page.Status);
            Assert.Contains(id, page.Grid("gvIncumbent"));

            page.Post("gvIncumbent", "Edit$" + row);
            // The second update posts Incumbent 1 and 16.75 for $ctl00.
            page.Post(prefix + "$ctl01", "", prefix + "$ddlIncumbent", "1", prefix + "$ctl00", "16.75");

            Assert.Equal("1", Site.Scalar("SELECT Incumbent FROM ApplicantCaseManager WHERE ApplicantId = @id", new SqlParameter("@id", id)));
            Assert.Equal("4", Site.Scalar("SELECT EducationReportingId FROM ApplicantCaseManager WHERE ApplicantId = @id", new SqlParameter("@id", id)));
            Assert.Equal("1", Site.Scalar("SELECT COUNT(*) FROM EmploymentRetention WHERE ApplicantId = @id AND Employer = 'Acme' AND HourlySalary = 11", new SqlParameter("@id", id)));
            Assert.Equal("16.75", Site.Scalar("SELECT HourlySalary FROM EmploymentRetention WHERE ApplicantId = @id AND Employer = 'Hydro'", new SqlParameter("@id", id)));
            // With Incumbent now 1, the applicant must have left gvIncumbent.
            Assert.DoesNotContain(id, page.Grid("gvIncumbent"));
        }

        [Fact]
        public void ApplicantLinkOpensTheParticipantPage()
        {
            string id = Site.NewApplicant("Linked", "Person");
            // A null InTaaccct is what puts the applicant in gvNotInTaaccct.
            Site.Sql("UPDATE Applicant SET InTaaccct = NULL WHERE ApplicantId = @id", new SqlParameter("@id", id));
            var page = new WebForm("General.aspx");
            // Takes the postback target from the link whose text is the id; the quotes in the
            // rendered call are HTML-encoded as &#39;.
            string link = Regex.Match(page.Grid("gvNotInTaaccct"), "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">" + id).Groups[1].Value;

            // Posting that target must move to the participant edit page, with the id in
            // txtStudentID and in gvParticipant.
            page.Post(link);

            Assert.EndsWith("/Searches/EditParticipantData.aspx", page.Address.AbsolutePath);
            Assert.Equal(id, page.Fields[page.Name("txtStudentID")]);
            Assert.Contains(id, page.Grid("gvParticipant"));
        }

        [Fact]
        public void QuestionableEmploymentListPrintsAsPdf()
        {
            // An incumbent with no wage gives the list chosen with 3 a row to print.
            ApplicantWithCaseManager(1, null);
            var page = new WebForm("General.aspx");
            page.Post("", "", "rblEmployment", "3");

            page.Click("btnPrintQuestionablEmployment");

            Assert.Equal("Incumbent, No Wage", page.PdfTitle());
        }

        [Fact]
        public void InTaaccctNotAnsweredIsListedAndPrinted()
        {
            string id = Site.NewApplicant("Unanswered", "Taaccct");
            // With the employment lists empty, the print must still go by its own list.
            Site.Sql("DELETE FROM ApplicantCaseManager");
            var page = new WebForm("General.aspx");
            // With ApplicantCaseManager emptied, gvIncumbent has no applicant links, yet the new
            // applicant, whose InTaaccct was never answered, must still be listed.
            Assert.DoesNotContain("lbApplicantId", page.Grid("gvIncumbent"));
            Assert.Contains(id, page.Grid("gvNotInTaaccct"));

            page.Click("btnInTaaccctNotAnswered");

            Assert.Equal("InTaaccct Not Answered", page.PdfTitle());
        }

        [Fact]
        public void CourseOfStudyChangesAndAwardsAreListed()
        {
            string changed = Site.NewApplicant("Changed", "Course");
            // Two course rows, for terms 201520 and 201530. The change list must show the later
            // term with its course, Mechatronics.
            Site.Sql("INSERT INTO ApplicantCourseOfStudy (ApplicantId, CourseOfStudy, Term) VALUES (@id, 'Welding', '201520'), (@id, 'Mechatronics', '201530')",
                new SqlParameter("@id", changed));
            string awarded = Site.NewApplicant("Awarded", "Person");
            Site.Sql("INSERT INTO ApplicantCredential (ApplicantId, DateAttained, CredentialNameId) VALUES (@id, '2016-05-05', 2)", new SqlParameter("@id", awarded));

            var page = new WebForm("General.aspx");

            Assert.Contains("<td>" + changed + "</td><td>Changed</td><td>Course</td><td>201530</td><td>Mechatronics</td>", page.Grid("gvCOSChange"));
            // Credential id 2 must appear in gvAwards under the name PLC.
            Assert.Contains("<td>" + awarded + "</td><td>Awarded</td><td>Person</td><td>PLC</td>", page.Grid("gvAwards"));
        }
    }
}
