/*
 * Checks the footer shown on every page and the application log page. The tests seed Applicant and
 * Log rows through Site, then read AppLog.aspx through a WebForm. They change its filters and
 * selection by postbacks, which carry the earlier choices forward in the form fields.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using Xunit;

namespace dravavio.Tests
{
    public class SiteAndLogTests
    {
        [Fact]
        public void EveryPageShowsVersionAndLastDataChange()
        {
            string id = Site.NewApplicant("Master", "Date");
            // A date far ahead makes this applicant the latest change, so the label shows it:
            // 2098-07-04 13:20 becomes 7/4/98-13, that is month, day, two-digit year and hour.
            Site.Sql("UPDATE Applicant SET DateModified = '2098-07-04 13:20:00' WHERE ApplicantId = @id", new SqlParameter("@id", id));

            var page = new WebForm("AppLog.aspx");

            Assert.Equal("7/4/98-13", page.Text("lblDate"));
            Assert.Contains("ver.-" + typeof(SiteMaster).Assembly.GetName().Version, page.Text("lblCopyVersion"));
        }

        [Fact]
        public void PostbackWithAnotherBrowsersFormIsRefused()
        {
            var page = new WebForm("AppLog.aspx");
            var other = new WebForm("AppLog.aspx");
            // The two WebForms have separate cookie sessions, and the second one now posts the
            // first one's fields, sharing the same dictionary.
            other.Fields = page.Fields;

            other.Post("gvLog", "Select$0");

            Assert.NotEqual(HttpStatusCode.OK, other.Status);
        }

        [Fact]
        public void LogIsFilteredByLevelLoggerAndDates()
        {
            // The ticks make the logger name unique, so only the two rows below match it.
            string logger = "test.Filter" + DateTime.Now.Ticks;
            Site.Sql("INSERT INTO Log (Date, Thread, Level, Logger, Message) VALUES ('2012-03-04 10:00:00', '1', 'WARN', @logger, 'warned in 2012')",
                new SqlParameter("@logger", logger));
            Site.Sql("INSERT INTO Log (Date, Thread, Level, Logger, Message) VALUES ('2013-03-04 10:00:00', '1', 'INFO', @logger, 'told in 2013')",
                new SqlParameter("@logger", logger));
            var page = new WebForm("AppLog.aspx");

            // Each filter is posted as the event target, and the later postbacks keep the logger
            // because Fields carry the selection forward.
            page.Post("ddlLogger", "", "ddlLogger", logger);
            Assert.Contains("warned in 2012", page.Html);
            Assert.Contains("told in 2013", page.Html);

            page.Post("ddlLevel", "", "ddlLevel", "WARN");
            Assert.Contains("warned in 2012", page.Html);
            Assert.DoesNotContain("told in 2013", page.Html);

            // Level % is expected to show every level again, while the start date drops the 2012
            // entry.
            page.Post("ddlLevel", "", "ddlLevel", "%", "txtStart", "01/01/2013");
            Assert.DoesNotContain("warned in 2012", page.Html);
            Assert.Contains("told in 2013", page.Html);

            // An end date of 03/03/2013 excludes the entry dated 2013-03-04.
            page.Post("txtEnd", "", "txtEnd", "03/03/2013");
            Assert.DoesNotContain("told in 2013", page.Html);
        }

        [Fact]
        public void SelectedEntryShowsItsMessageAndException()
        {
            string logger = "test.Select" + DateTime.Now.Ticks;
            Site.Sql("INSERT INTO Log (Date, Thread, Level, Logger, Message, Exception) VALUES ('2014-01-01 10:00:00', '1', 'ERROR', @logger, 'failed <here>', 'System.Exception: boom')",
                new SqlParameter("@logger", logger));
            Site.Sql("INSERT INTO Log (Date, Thread, Level, Logger, Message) VALUES ('2014-01-02 10:00:00', '1', 'INFO', @logger, 'all fine')",
                new SqlParameter("@logger", logger));
            var page = new WebForm("AppLog.aspx");
            page.Post("ddlLogger", "", "ddlLogger", logger);

            // Row 1 holds the older ERROR entry, so the grid is expected to list newer entries
            // first.
            page.Post("gvLog", "Select$1");
            // Text decodes the HTML, so the encoded <here> reads back as typed.
            Assert.Equal("failed <here>", page.Text("lblMessage"));
            Assert.Equal("System.Exception: boom", page.Text("lblException"));

            page.Post("gvLog", "Select$0");
            Assert.Equal("all fine", page.Text("lblMessage"));
            // An entry with no exception shows this prompt instead.
            Assert.Equal("Click Select to view the Exception", page.Text("lblException"));
        }
    }
}
