/*
 * Drives the links from the participant search page to other pages: its add button, its
 * participant-data button and its print button. Each test follows one of these links in a WebForm
 * and checks the result in the rendered HTML, in the database or in the returned PDF. Inputs and
 * CommandLink read the DetailsView on the add-and-edit page, so a test can fill its fields by
 * position and post its command back.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace dravavio.Tests
{
    public class LinkedPagesTests
    {
        /// <summary>The names of the DetailsView's inputs, in the order of its rows.</summary>
        private static string[] Inputs(WebForm page)
        {
            // Names come from every name attribute in the table's HTML, in document order, so an
            // index picks the right field only while the rows and their inputs stay as rendered.
            return Regex.Matches(page.Grid("dvParticipant"), "name=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        private static string CommandLink(WebForm page)
        {
            // Takes the target of the first __doPostBack link in the DetailsView, whose quotes are
            // still HTML-encoded as &#39;, so the test can post that command with an empty
            // argument.
            return Regex.Match(page.Grid("dvParticipant"), "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)").Groups[1].Value;
        }

        [Fact]
        public void AddedParticipantIsFoundBySearch()
        {
            // N9 plus seven digits has the same nine characters as the ids Site.NewApplicant
            // makes; for example, ticks ending in 0012345 give N90012345.
            string id = "N9" + (DateTime.Now.Ticks % 10000000).ToString("D7");
            string last = "Add" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var page = new WebForm("Searches/EditParticipantData.aspx");
            page.Click("btnAdd");
            Assert.EndsWith("/Searches/AddParticipant.aspx", page.Address.AbsolutePath);

            string[] inputs = Inputs(page);
            // In add mode the first inputs hold the id, the last name and the first name; inputs 3
            // and 5 keep the values the page loaded with.
            page.Post(CommandLink(page), "", inputs[0], id, inputs[1], last, inputs[2], "Zoe", inputs[4], "01/15/2016", inputs[6], "1");

            page.Get("Searches/EditParticipantData.aspx").Click("btnSearch", "txtLastName", last);
            Assert.Contains(id, page.Grid("gvParticipant"));
            // The concatenation lets one scalar check both the stored enrollment date, time
            // included, and the InTaaccct value.
            Assert.Equal("2016-01-15 00:00:00|1", Site.Scalar("SELECT EnrollmentDate || '|' || InTaaccct FROM Applicant WHERE ApplicantId = @id", new SqlParameter("@id", id)));
        }

        [Fact]
        public void ParticipantWithAnMIdOpensForEditing()
        {
            string id = "M" + (DateTime.Now.Ticks % 100000000).ToString("D8");
            Site.Sql("INSERT INTO Applicant (ApplicantId, FirstName, LastName) VALUES (@id, 'Mia', 'Moss')", new SqlParameter("@id", id));
            var page = new WebForm("Searches/EditParticipantData.aspx");
            page.Click("btnSearch", "txtStudentID", id);
            page.Post("gvParticipant", "Select$0");

            page.Click("btnParticipantData");
            Assert.EndsWith("/Searches/AddParticipant.aspx", page.Address.AbsolutePath);
            Assert.Contains(id, page.Grid("dvParticipant"));

            // In edit mode the test expects the first input to be the last name, not the id as it
            // is when adding.
            page.Post(CommandLink(page), "", Inputs(page)[0], "Moss-Lee");
            Assert.Equal("Moss-Lee", Site.Scalar("SELECT LastName FROM Applicant WHERE ApplicantId = @id", new SqlParameter("@id", id)));
        }

        [Fact]
        public void PrintSelectorSendsTheChosenSectionsAsPdf()
        {
            // A new WebForm has its own cookie session, so nothing is selected yet.
            Assert.Equal("No participant is selected.", new WebForm("Print/PrintSelector.aspx").Text("lblParticipant"));
            string last = "Prn" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string id = Site.NewApplicant(last, "Pia");
            var page = new WebForm("Searches/EditParticipantData.aspx");
            page.Click("btnSearch", "txtLastName", last);
            page.Post("gvParticipant", "Select$0");

            page.Click("btnPrint");
            Assert.EndsWith("/Print/PrintSelector.aspx", page.Address.AbsolutePath);
            page.Click("btnPrint", "cblSections$1", "CaseNotes", "cblSections$2", "WorkHistory");

            // The title ends with the id minus its N and its first two digits: for N12345678 it
            // ends with "Pia - 345678".
            Assert.Equal(last + " Pia - " + id.Substring(3), page.PdfTitle());
        }
    }
}
