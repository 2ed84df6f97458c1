/*
 * Stores and reads applicant transcript rows, each holding a grade for one applicant, course and
 * term, and provides helpers that convert grades and terms and total credit hours and grade
 * points. Save and SaveSelneRenRecord choose between insert and update by looking up an existing
 * row on applicant, the first six characters of the course and the term. Import matches on the
 * full course value and rewrites only the grade. Read methods build objects through
 * BuildCollection, whose column order must match each SELECT. Every database call opens its own
 * connection from the shared connection string. Read methods log errors and return empty lists,
 * while Insert, Update and the grade lookups let exceptions reach the caller.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data.SqlClient;
using log4net;
using System.Reflection;

namespace dravavio.Entity
{
    public class ApplicantTranscript
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once, when the class is first used. If the configuration has no such entry, the
        /// indexer gives null and ToString throws, so the type fails to initialise and no member of
        /// the class can be used.
        /// </summary>
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

		/// <summary>
		/// Primary key of the row. Values below 1 mean no row is known, and Update relies on that.
		/// </summary>
		private int _applicantTranscriptId;
        public int ApplicantTranscriptId
        {
            get { return _applicantTranscriptId; }
            set { _applicantTranscriptId = value; }
        }

		private string _applicantId;
        public string ApplicantId
        {
            get { return _applicantId; }
            set { _applicantId = value; }
        }

		/// <summary>
		/// Only the first six characters identify the course for Save's matching and for the credit
		/// lookups. The full value is stored and is what Import matches on.
		/// GetApplicantTranscriptId needs at least six characters here.
		/// </summary>
		private string _CoursesId;
        public string CoursesId
        {
            get { return _CoursesId; }
            set { _CoursesId = value; }
        }

		/// <summary>
		/// Term code made of a four-digit year and a two-digit season code of 10, 20 or 30, in the
		/// form GetTermFromTermId and GetTermIdFromTerm convert.
		/// </summary>
		private string _termId;
        public string TermId
        {
            get { return _termId; }
            set { _termId = value; }
        }

		/// <summary>
		/// Key into CourseGradeLookUp, used to find the grade description and the grade point
		/// value.
		/// </summary>
		private int _gradeId;
        public int GradeId
        {
            get { return _gradeId; }
            set { _gradeId = value; }
        }

		/// <summary>
		/// Set by the database with GETDATE() on every insert and update, so a value set here is
		/// never written. It is only filled when a row is read back.
		/// </summary>
		private DateTime _dateModified;
        public DateTime DateModified
        {
            get { return _dateModified; }
            set { _dateModified = value; }
        }

        public ApplicantTranscript() { }

        // SAVE process for ApplicantTranscript data
        // transient IDVs have IDs of -1
        // records on file have IDs >=1
        public int Save()
        {
            return ApplicantTranscript.Save(this);
        }
        /// <summary>
        /// Returns -1 without touching the database when applicant, course or term is blank.
        /// Otherwise the branch is chosen by a database lookup on applicant, course prefix and
        /// term, not by the object's own ApplicantTranscriptId, so an object that carries an id but
        /// has no matching row is inserted. The result is the row id, or -1 when the write did not
        /// take.
        /// </summary>
        public static int Save(ApplicantTranscript at)
        {
            int retVal = -1;

            // transient record
            if (!String.IsNullOrWhiteSpace(at.ApplicantId) 
                && !String.IsNullOrWhiteSpace(at.CoursesId) 
                && !String.IsNullOrWhiteSpace(at.TermId)
                )
            {
                # region Update existing record
                // existing record
                if (at.GetApplicantTranscriptId() > 0)
                {
                    // Update repeats the lookup because ApplicantTranscriptId on the object may
                    // still be below 1 at this point.
                    retVal = at.Update();
                }
                #endregion

                # region Insert new record
                else
                {
                    // Insert reports its result by looking the row up again after writing it.
                    retVal = at.Insert();
                }
                #endregion
            }
            return retVal;
        }

        #region Private Methods

        /// <summary>
        /// UPDATE function for table ApplicantTranscript
        /// </summary>
        /// <returns>Identity value or -1 if an error</returns>
        private int Update()
        {
            // An id above 0 set by the caller is used as is in the WHERE clause. Otherwise the id
            // is found by applicant, course prefix and term, and -1 is returned when no row
            // exists.
            if (this.ApplicantTranscriptId < 1)
            {
                this.ApplicantTranscriptId = this.GetApplicantTranscriptId();
                if (this.ApplicantTranscriptId < 1)
                    return -1;
            }
            int ident;
            // ApplicantId is not in the SET list, so an update never moves a row to another
            // applicant. The full CoursesId is written even though the row was found by its first
            // six characters.
            string sql = "UPDATE ApplicantTranscript SET CoursesId = @coursesId, TermId = @termId";
            sql += ", GradeId = @gradeId";
            sql += ", DateModified = GETDATE() WHERE applicantTranscriptId = @applicantTranscriptId;";
            int result = ExecuteNonQuery(sql,
                CreateParameter("@coursesId", this.CoursesId),
                CreateParameter("@termId", this.TermId),
                CreateParameter("@gradeId", this.GradeId),
                CreateParameter("@applicantTranscriptId", this.ApplicantTranscriptId));
            // Zero rows affected, meaning the id no longer exists, gives -1 instead of the id.
            if (result > 0)
                ident = this.ApplicantTranscriptId;
            else
                ident = -1;
            return ident;
        }

        /// <summary>
        /// INSERT function for table ApplicantTranscript
        /// </summary>
        /// <returns>Identity value or -1 if an error</returns>
        private int Insert()
        {
            int ident = -1;
            string sql = "INSERT INTO ApplicantTranscript (applicantId, CoursesId, TermId, GradeId, DateModified) VALUES (";
            sql = sql + "@applicantId, @coursesId, @termId, ";
            sql += "@gradeId, GETDATE())";
            // The affected-row count is ignored, and any SQL exception reaches the caller. Success
            // is judged only by whether the lookup below finds the row.
            ExecuteNonQuery(sql,
                CreateParameter("@applicantId", this.ApplicantId),
                CreateParameter("@coursesId", this.CoursesId),
                CreateParameter("@termId", this.TermId),
                CreateParameter("@gradeId", this.GradeId));

            ident = this.GetApplicantTranscriptId();
            return ident;
        }

        /// <summary>
        /// Insert-or-update for imported rows that matches on the full CoursesId, unlike the
        /// six-character prefix Save uses. Return codes: Insert's row id when nothing matches; rows
        /// affected by the grade update; -2 when the grade is already the same; -3 when duplicates
        /// exist. The -3 replaces the other two values, and it is returned after the first row has
        /// already been handled.
        /// </summary>
        internal int Import()
        {
            int retVal = -1;
            List<dravavio.Entity.ApplicantTranscript> al = this.GetDbApplicantTranscriptByApplicantTranscript();
            if (al.Count == 0) return this.Insert();

            // Only the first returned row is compared and updated. Any further rows are treated as
            // duplicates below.
            ApplicantTranscript item = al[0];

            // evaluate the incoming to see if it fits
            if (this.GradeId != item.GradeId )
            {
                // Grade is different update
                string sql = "UPDATE ApplicantTranscript SET GradeId = @gradeId";
                sql += ", DateModified = GETDATE() WHERE applicantTranscriptId = @applicantTranscriptId;";
                retVal = ExecuteNonQuery(sql,
                    CreateParameter("@gradeId", this.GradeId),
                    CreateParameter("@applicantTranscriptId", item.ApplicantTranscriptId));
            }
            else
            {
                retVal = -2;
            }

            if (al.Count > 1)
            {
                // something is out of whack
                string ids = "";
                // Starts at index 1, so the log lists only the extra rows. For ids 5, 8 and 9 it
                // logs "8,9," with a trailing comma, after row 5 may already have had its grade
                // updated.
                for (int i = 1; i < al.Count; i++)
                {
                    ids += al[i].ApplicantTranscriptId.ToString() + ",";
                }
                retVal = -3;
                log.Error("Duplicates were found in ApplicantTranscript at ApplicantTranscriptId " + ids);
            }
            return retVal;
        }

        /// <summary>
        /// Attempts to find the PK ID for the current record
        /// </summary>
        /// <returns>PK ID or -1 if not found or a mature IDV</returns>
        private int GetApplicantTranscriptId()
        {
            // Returns the first matching id, or -1 when no row matches or the query fails. It
            // returns 0 when the value does not parse, because TryParse sets its out argument to 0
            // on failure.
            int retVal = -1;
            string sql = "SELECT applicantTranscriptId FROM ApplicantTranscript WHERE applicantId = @applicantId"
                + " AND SUBSTRING(CoursesId,1,6) = @course AND TermId = @termId;";
            // This runs before the try, so a CoursesId that is null or shorter than six characters
            // throws out of this method instead of giving -1. SQL SUBSTRING(CoursesId,1,6) takes
            // the same six-character prefix.
            string course = this.CoursesId.Substring(0, 6);

            object obj;
            // check for Dupes exist
            try
            {
                // When no row matches, obj is null and its ToString throws. The catch below then
                // logs a plain miss as a SQL error, and retVal stays -1.
                obj = ExecuteScalar(sql,
                    CreateParameter("@applicantId", this.ApplicantId),
                    CreateParameter("@course", course),
                    CreateParameter("@termId", this.TermId));
                // no exception thrown, results exist
                int.TryParse(obj.ToString(), out retVal);
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            return retVal;
        }

        private List<ApplicantTranscript> GetDbApplicantTranscriptByApplicantTranscript()
        {
            return this.GetDbApplicantTranscriptByApplicantTranscript(System.DateTime.Now);
        }

        /// <summary>
        /// Exact match on applicant, term and the full CoursesId, which Import uses to find
        /// existing rows. It gives an empty list when nothing matches or the query fails, because
        /// the error is only logged.
        /// </summary>
        private List<ApplicantTranscript> GetDbApplicantTranscriptByApplicantTranscript(System.DateTime endDate)
        {
            List<ApplicantTranscript> apps = new List<ApplicantTranscript>();
            string sql = "SELECT applicantTranscriptId, applicantId, CoursesId, TermId, GradeId, DateModified";
            sql += " FROM ApplicantTranscript WHERE applicantId = @applicantId AND TermId = @termId";
            sql += " AND CoursesId = @coursesId;";
            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.Add(CreateParameter("@applicantId", this.ApplicantId));
            cmd.Parameters.Add(CreateParameter("@termId", this.TermId));
            cmd.Parameters.Add(CreateParameter("@coursesId", this.CoursesId));
            SqlDataReader reader = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    apps = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            // The state is Open only if conn.Open succeeded. A failed Open leaves nothing to
            // close.
            if (conn.State.ToString().Equals("Open"))
            {
                conn.Close();
            }
            return apps;
        }

        static internal List<ApplicantTranscript> GetApplicantTranscriptByApplicantId(string applicantId)
        {
            return GetApplicantTranscriptByApplicantId(applicantId, System.DateTime.Now);
        }

        /// <summary>
        /// Returns the applicant's rows whose TermId is at or before the latest term that ended
        /// before endDate. endDate is sent as a yyyy-MM-dd string, which drops its time of day. If
        /// no term ended before endDate, MAX gives NULL, the comparison is never true, and the list
        /// is empty.
        /// </summary>
        static internal List<ApplicantTranscript> GetApplicantTranscriptByApplicantId(string applicantId, System.DateTime endDate)
        {
            List<ApplicantTranscript> apps = new List<ApplicantTranscript>();
            string sql = "SELECT applicantTranscriptId, applicantId, CoursesId, TermId, GradeId, DateModified";
            sql += " FROM ApplicantTranscript WHERE applicantId = @applicantId AND TermId <= ";
            sql += " (SELECT MAX(TermId) FROM Term WHERE TermEndDate < @endDate);";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.Add(CreateParameter("@applicantId", applicantId));
            cmd.Parameters.Add(CreateParameter("@endDate", endDate.ToString("yyyy-MM-dd")));
            SqlDataReader reader = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    apps = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            if (conn.State.ToString().Equals("Open"))
            {
                conn.Close();
            }
            return apps;
        }
        #endregion

        /// <summary>
        /// Retrieves a collection of all ApplicantTranscript.
        /// </summary>
        public static List<ApplicantTranscript> GetAllApplicantTranscript()
        {
            // Reads the whole table without a filter. An error is logged and gives an empty list.
            List<ApplicantTranscript> apps = new List<ApplicantTranscript>();
            string sql = "SELECT applicantTranscriptId, applicantId, CoursesId, TermId, GradeId, DateModified";
            sql += " FROM ApplicantTranscript";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            SqlDataReader reader = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    apps = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            if (conn.State.ToString().Equals("Open"))
            {
                conn.Close();
            }
            return apps;
        }

        #region Private Methods

        /// <summary>
        /// Reads columns by position, so every SELECT that feeds it must list
        /// applicantTranscriptId, applicantId, CoursesId, TermId, GradeId and DateModified in that
        /// order. Each SafeGet call is passed a fallback of -1, an empty string or
        /// DateTime.MinValue.
        /// </summary>
        private static List<dravavio.Entity.ApplicantTranscript> BuildCollection(SqlDataReader reader)
        {
        	List<dravavio.Entity.ApplicantTranscript> output = new List<dravavio.Entity.ApplicantTranscript>();

            while (reader.Read())
            {
                ApplicantTranscript item = new ApplicantTranscript();

                item.ApplicantTranscriptId = reader.SafeGetInt32(0, -1);
                item.ApplicantId = reader.SafeGetString(1, "", true);
                item.CoursesId = reader.SafeGetString(2, "", true);
                item.TermId = reader.SafeGetString(3, "", true);
                item.GradeId = reader.SafeGetInt32(4, -1);
                item.DateModified = reader.SafeGetDateTime(5, DateTime.MinValue);

                output.Add(item);
            }
            return output;
        }

        /// <summary>
        /// Gives the description for a grade id, or an empty string when no row matches. Query
        /// errors are not caught here.
        /// </summary>
        internal static string GetGradeDescFromGradeId(int gradeId)
        {
            string query = "SELECT GradeDescription FROM CourseGradeLookUp WHERE CourseGradeId = @gradeId;";
            object result = ExecuteScalar(query, CreateParameter("@gradeId", gradeId));
            if (result != null)
            {
                return result.ToString();
            }
            else return String.Empty;
            
        }

        /// <summary>
        /// Only the first character, upper-cased, is looked up, so "b+" and "B" both search for
        /// "B". An empty string throws from Substring. The result is -1 when no row matches, and 0
        /// when the stored id does not parse.
        /// </summary>
        private static int GetGradeIdFromGradeDesc(string grade)
        {
            int gradeId = -1;
            string query = "SELECT CourseGradeId FROM CourseGradeLookUp WHERE GradeDescription = @grade;";
            object result = ExecuteScalar(query, CreateParameter("@grade", grade.Substring(0,1).ToUpper()));
            if (result != null)
            {
                int.TryParse(result.ToString(), out gradeId);
            }
            return gradeId;
        }

        internal static string GetTermFromTermId(string termId)
        {
            // Expects at least six characters: a four-digit year followed by a two-digit season
            // code.
            string year = termId.Substring(0, 4);
            int intYear;
            int.TryParse(year, out intYear);
            // Summer and Fall codes belong to the year before the one in the id. "201910" becomes
            // "Summer 2018", "201920" becomes "Fall 2018" and "201930" becomes "Spring 2019". Any
            // other code returns the id unchanged.
            intYear--;
            string priorYear = intYear.ToString();
            string partTerm = termId.Substring(4,2);
            switch (partTerm)
            {
                case "10":
                    partTerm = "Summer " + priorYear;
                    break;
                case "20":
                    partTerm = "Fall " + priorYear;
                    break;
                case "30":
                    partTerm = "Spring " + year;
                    break;
                default:
                    partTerm = termId;
                    break;
            }
            return partTerm;
        }

        /// <summary>
        /// Inverse of GetTermFromTermId: "Fall 2018" gives "201920" and "Spring 2019" gives
        /// "201930". The input must be a season and a year separated by one space. A term with no
        /// space throws on arr[1], and an unparsable year or an unknown season gives an empty
        /// string.
        /// </summary>
        private static string GetTermIdFromTerm(string term)
        {
            string termId = "";
            string[] arr = term.Split(' ');
            int year;
            if (int.TryParse(arr[1], out year))
            {
                switch (arr[0])
                {
                    case "Summer":
                        termId = (year + 1).ToString() + "10";
                        break;
                    case "Fall":
                        termId = (year + 1).ToString() + "20";
                        break;
                    case "Spring":
                        termId = (year).ToString() + "30";
                        break;
                    default:
                        termId = "";
                        break;
                }
            }
            return termId;
        }

        /// <summary>
        /// Attempts to save a transcript record when no matching record is on file
        /// </summary>
        internal static void SaveSelneRenRecord(string applicant, string course, string term, string grade)
        {
            // A blank term or grade ends the method without writing anything. An existing row for
            // the same applicant, course prefix and term is left untouched even if its grade
            // differs. Only a missing row is inserted, and the result of that insert is not
            // reported.
            ApplicantTranscript at = new ApplicantTranscript();
            at.ApplicantId = applicant;
            at.CoursesId = course;
            if (!string.IsNullOrWhiteSpace(term) && !string.IsNullOrWhiteSpace(grade))
            {
                at.TermId = ApplicantTranscript.GetTermIdFromTerm(term);
                int i;
                // Accepts term ids from 201511 through 201930. "Spring 2019" (201930) passes,
                // while "Summer 2014" (201510) and "Summer 2019" (202010) are rejected. An empty
                // id from GetTermIdFromTerm fails TryParse and is rejected too.
                if (int.TryParse(at.TermId, out i) && i > 201510 && i < 201931) // sanity check term
                {
                    // grade has at least one character here, so the one-character Substring inside
                    // cannot fail on length. A grade with no lookup match stores GradeId -1.
                    at.GradeId = ApplicantTranscript.GetGradeIdFromGradeDesc(grade);
                    at.ApplicantTranscriptId = at.GetApplicantTranscriptId();
                    if (at.ApplicantTranscriptId < 1)
                    {
                        at.Insert();
                    }
                }
            }
        }

        /// <summary>
        /// Sums CreditHours over the applicant's rows, matching each row to CoursesLookUp by the
        /// first six characters of CoursesId. A row with no matching course adds NULL, which SUM
        /// skips. With no rows, SUM is NULL, its text is empty, TryParse fails and 0 is returned. A
        /// subquery that finds two course rows is a SQL error, which is logged and gives 0.
        /// </summary>
        internal static int GetCreditHoursByApplicantId(string applicantId)
        {
            int retVal = 0;
            string sql = "SELECT SUM(x.Hours) AS CreditHoursEarned FROM (SELECT (SELECT CreditHours FROM CoursesLookUp "
                + " WHERE Course = SUBSTRING(ApplicantTranscript.CoursesId,1,6)) AS Hours FROM ApplicantTranscript "
                + " WHERE applicantId = @applicantId) x;";

            try
            {
                object result = ExecuteScalar(sql, CreateParameter("@applicantId", applicantId));
                int.TryParse(result.ToString(), out retVal);
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            return retVal;
        }

        /// <summary>
        /// Sums credit hours times grade point value, which is total grade points and not an
        /// average. For example, 3 hours at 4.0 plus 4 hours at 3.0 gives 24. A row missing either
        /// lookup multiplies to NULL and is skipped by SUM. No rows, or an error, give 0.
        /// </summary>
        internal static double GetCreditsByApplicantId(string applicantId)
        {
            double retVal = 0.00;
            string sql = "SELECT SUM(x.hours  * x.credits) AS credits FROM "
                + " (SELECT (SELECT CreditHours FROM CoursesLookUp WHERE Course = SUBSTRING(at.CoursesId, 1, 6)) AS hours, "
                + " (SELECT GradePointValue FROM CourseGradeLookUp WHERE CourseGradeId = at.GradeId) AS credits "
                + " FROM ApplicantTranscript at WHERE applicantId = @applicantId) x";

            try
            {
                object result = ExecuteScalar(sql, CreateParameter("@applicantId", applicantId));
                double.TryParse(result.ToString(), out retVal);
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            return retVal;
        }

        private static SqlParameter CreateParameter(string name, object value)
        {
            // A null value is sent as an empty string, not as SQL NULL. The parameter type is
            // inferred from the value's .NET type.
            return new SqlParameter(name, value ?? String.Empty);
        }

        /// <summary>
        /// Opens a new connection for each call and disposes it on return. Exceptions are not
        /// caught here and reach the caller.
        /// </summary>
        private static object ExecuteScalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Returns the affected-row count. Like ExecuteScalar, it uses its own connection and lets
        /// exceptions through.
        /// </summary>
        private static int ExecuteNonQuery(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
