/*
 * xUnit tests for the entity classes' save and load rules and for the reader and string helper
 * extensions. Tests that touch tables first create their own applicant with Site.NewApplicant and
 * check only that applicant's rows, using Site.Sql and Site.Scalar for raw SQL. The reader tests
 * never query the database. They build a one-row, one-column DataTable in Row and read it through
 * a DataTableReader.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using dravavio.Entity;
using Xunit;

namespace dravavio.Tests
{
    public class EntityRuleTests
    {
        [Fact]
        public void ApplicantCaseManagerSaveInsertsThenUpdatesTheSameRow()
        {
            string id = Site.NewApplicant("Case", "Manager");
            // PriorGPA has more digits than are kept. The read-back expects "3.456", so the extra
            // digits are cut; rounding would have given "3.457".
            var acm = new ApplicantCaseManager { ApplicantId = id, CaseManagerId = "JD", Incumbent = 2, PriorGPA = "3.456789", TAAEligible = true, AnotherGrantId = "7", EmploymentStatusId = "3" };

            // There is no row yet, so this Save inserts. The second Save must update that row,
            // which the count of 1 at the end checks.
            Assert.True(acm.Save());
            ApplicantCaseManager stored = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId(id);
            Assert.Equal(2, stored.Incumbent);
            Assert.Equal("3.456", stored.PriorGPA);
            Assert.True(stored.TAAEligible);
            Assert.Equal("7", stored.AnotherGrantId);
            Assert.Equal("3", stored.EmploymentStatusId);

            stored.Incumbent = 1;
            stored.TAAEligible = false;
            // NSCCstudent was not set at insert, so this checks that a field first given on update
            // is written too.
            stored.NSCCstudent = 2;
            Assert.True(stored.Save());
            stored = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId(id);
            Assert.Equal(1, stored.Incumbent);
            Assert.False(stored.TAAEligible);
            Assert.Equal(2, stored.NSCCstudent);
            ApplicantCaseManager again = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId(id);
            // HashSet finds a separately loaded instance only if ApplicantCaseManager's Equals and
            // GetHashCode treat two loads of one row as equal.
            Assert.Contains(again, new System.Collections.Generic.HashSet<ApplicantCaseManager> { stored });
            // Site.Scalar returns its result as text, so counts compare with "1" and a null column
            // compares with "".
            Assert.Equal("1", Site.Scalar("SELECT COUNT(*) FROM ApplicantCaseManager WHERE ApplicantId = @id", new SqlParameter("@id", id)));
        }

        [Fact]
        public void EmploymentRetentionSaveInsertsThenUpdatesAndReadsBack()
        {
            string id = Site.NewApplicant("Employment", "Saved");
            // SecondQuarter is never set and must read back false.
            var er = new EmploymentRetention { ApplicantId = id, Employer = "Acme", HourlySalary = 15.5, FirstQuarter = true, EmploymentStartDate = new DateTime(2015, 3, 7) };

            int newId = er.Save();
            Assert.True(newId > 0);
            er.HourlySalary = 17.25;
            er.AdvancedPosition = new DateTime(2016, 1, 2);
            // Returning the same id shows the second Save updated the row rather than adding one;
            // Assert.Single below confirms it.
            Assert.Equal(newId, er.Save());

            var stored = EmploymentRetention.GetEmploymentRetentionByApplicantId(id, DateTime.Now);
            Assert.Single(stored);
            Assert.Equal(17.25, stored[0].HourlySalary);
            Assert.True(stored[0].FirstQuarter);
            Assert.False(stored[0].SecondQuarter);
            Assert.Equal(new DateTime(2015, 3, 7), stored[0].EmploymentStartDate);
            Assert.Equal(new DateTime(2016, 1, 2), stored[0].AdvancedPosition);
            // Passing the employment start date itself gives null, not an empty list, while
            // DateTime.Now returned the row.
            Assert.Null(EmploymentRetention.GetEmploymentRetentionByApplicantId(id, new DateTime(2015, 3, 7)));
        }

        [Fact]
        public void ProgramParticipationSaveKeepsOneRowPerApplicant()
        {
            string id = Site.NewApplicant("Program", "Exit");
            new ProgramParticipation { ApplicantId = id, ExitDate = new DateTime(2016, 5, 1), ExitReasonId = 2 }.Save();
            // The second save for the same applicant replaces the first one's date and reason
            // rather than adding a row.
            new ProgramParticipation { ApplicantId = id, ExitDate = new DateTime(2016, 6, 1), ExitReasonId = 3 }.Save();

            ProgramParticipation stored = ProgramParticipation.GetProgramParticipationByAppId(id);
            Assert.Equal(new DateTime(2016, 6, 1), stored.ExitDate);
            Assert.Equal(3, stored.ExitReasonId);
            Assert.Equal("1", Site.Scalar("SELECT COUNT(*) FROM ProgramParticipation WHERE ApplicantId = @id", new SqlParameter("@id", id)));

            // ExitDate is left at DateTime's default here, and the stored exit date must come back
            // empty.
            new ProgramParticipation { ApplicantId = id, ExitReasonId = 0 }.Save();
            Assert.Equal("", Site.Scalar("SELECT ExitDate FROM ProgramParticipation WHERE ApplicantId = @id", new SqlParameter("@id", id)));
        }

        [Fact]
        public void CredentialRowsFlattenByCredentialId()
        {
            string id = Site.NewApplicant("Credential", "Rows");
            // Two credential rows, ids 1 and 3, which the loader folds into one object with a date
            // property per credential: IAM for id 1 and IE for id 3.
            Site.Sql("INSERT INTO ApplicantCredential (ApplicantId, DateAttained, CredentialNameId) VALUES (@id, '2016-03-15', 1), (@id, '2016-04-20', 3)", new SqlParameter("@id", id));

            ApplicantCredentialWS creds = ApplicantCredentialWS.GetApplicantCredentialByApplicantId(id);
            Assert.Equal(id, creds.ApplicantId);
            Assert.Equal(new DateTime(2016, 3, 15), creds.IAM);
            Assert.Equal(new DateTime(2016, 4, 20), creds.IE);
        }

        [Fact]
        public void VsiMergeTakesTheIncomingValues()
        {
            var stored = new VSI { ApplicantID = "N1", LanguageId = 3 };
            // The stored object starts with only LanguageId 3. After Merge it holds all three
            // incoming values, with the new LanguageId replacing the old one.
            Assert.Equal(3, stored.Merge(new VSI { ApplicantID = "N1", RaceCodeId = 2, GenderId = 1, LanguageId = 5 }));
            Assert.Equal(2, stored.RaceCodeId);
            Assert.Equal(1, stored.GenderId);
            Assert.Equal(5, stored.LanguageId);
        }

        [Fact]
        public void FailedQueriesAreNotTakenForResults()
        {
            // A query on a missing table must give -1 rather than a count, while FormatTableToCsv
            // must let the error escape.
            Assert.Equal(-1, Utility.ExecuteScalarInt32("SELECT COUNT(*) FROM NoSuchTable"));
            Assert.ThrowsAny<Exception>(() => Utility.FormatTableToCsv("NoSuchTable"));
        }

        [Fact]
        public void CsvReaderReadsPastABlankLine()
        {
            // The input has a quoted field with a doubled quote, then an empty line. The doubled
            // quote must read as one quote, and the empty line must be skipped, so the second read
            // gives d and e.
            var reader = new dravavio.Import.ReadWriteCSV.CsvFileReader(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes("a,\"b\"\"c\"\n\nd,e\n")));
            // The same row object is reused, and each ReadRow call replaces its contents.
            var row = new dravavio.Import.ReadWriteCSV.CsvRow();
            Assert.True(reader.ReadRow(row));
            Assert.Equal(new[] { "a", "b\"c" }, row);
            Assert.True(reader.ReadRow(row));
            Assert.Equal(new[] { "d", "e" }, row);
            Assert.False(reader.ReadRow(row));
        }

        /// <summary>
        /// Returns a reader already positioned on a single row. Its only column is typed object, so
        /// the value reaches the SafeGet helpers exactly as given, including DBNull or a string.
        /// </summary>
        private static IDataReader Row(object value)
        {
            var table = new DataTable();
            table.Columns.Add("v", typeof(object));
            table.Rows.Add(value);
            var reader = table.CreateDataReader();
            reader.Read();
            return reader;
        }

        /// <summary>
        /// Text is read month/day/year, with an optional 12-hour time with AM/PM or a 24-hour time;
        /// for example, 12:30 AM gives 00:30. An ISO date gives DateTime.MinValue, while text that
        /// cannot be parsed gives the fallback passed in, 1999-01-01.
        /// </summary>
        [Theory]
        [InlineData("3/7/2015 1:05:00 PM", "2015-03-07 13:05:00")]
        [InlineData("3/7/2015 12:30:00 AM", "2015-03-07 00:30:00")]
        [InlineData("3/7/2015 12:30:00", "2015-03-07 12:30:00")]
        [InlineData("3/7/2015", "2015-03-07 00:00:00")]
        [InlineData("2015-03-07", "0001-01-01 00:00:00")]
        [InlineData("x/7/2015", "1999-01-01 00:00:00")]
        public void SafeGetDateTimeReadsMonthDayYear(string text, string expected)
        {
            var reader = (DataTableReader)Row(text);
            Assert.Equal(DateTime.Parse(expected), reader.SafeGetDateTime(0, new DateTime(1999, 1, 1)));
        }

        [Fact]
        public void SafeGettersFallBackAsDocumented()
        {
            // A null Int32 with no fallback gives -1, and non-numeric text gives 0 even when 5 is
            // passed. Strings are trimmed. "yes" reads true and "n" false. "1,2x" as a double
            // gives 0, not the fallback 9.0.
            Assert.Equal(-1, ((DataTableReader)Row(DBNull.Value)).SafeGetInt32(0));
            Assert.Equal(0, ((DataTableReader)Row("abc")).SafeGetInt32(0, 5));
            Assert.Equal("x", ((DataTableReader)Row("  x ")).SafeGetString(0));
            Assert.True(((DataTableReader)Row("yes")).SafeGetBool(0));
            Assert.False(((DataTableReader)Row("n")).SafeGetBool(0));
            Assert.Equal(0.0, ((DataTableReader)Row("1,2x")).SafeGetDouble(0, 9.0));
        }

        /// <summary>
        /// The first four digits are a year and the last two pick the start date. Suffix 20 gives
        /// September 1 of the year before, and 30 gives January 1 of that year. Any other suffix,
        /// or none at all, gives DateTime.MinValue.
        /// </summary>
        [Theory]
        [InlineData("201520", "2014-09-01")]
        [InlineData("201530", "2015-01-01")]
        [InlineData("201599", "0001-01-01")]
        [InlineData("2015", "0001-01-01")]
        public void CollegeTermToDateMapsTermCodes(string term, string expected)
        {
            Assert.Equal(DateTime.Parse(expected), term.CollegeTermToDate());
        }
    }
}
