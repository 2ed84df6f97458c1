/*
 * Persists applicant course-of-study rows with SQL built as strings, with every text value passed
 * through Escape. Save decides between Update and Insert. When the object has no id yet, it first
 * looks one up by the applicant, course and term triple. The import path reloads the stored row
 * and writes only the columns that differ. The readers share BuildCollection to map result columns
 * to properties by position. Return codes follow one scheme: -1 means failure or nothing built,
 * and -2 means the stored row already matched. IsInTaaccctUpdate reaches into the Applicant and
 * Programs classes to sync an applicant's InTaaccct flag.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using log4net;
using System.Data;
using System.Data.Common;

namespace dravavio.Entity
{
    public class ApplicantCourseOfStudy
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The connection string is read once per type, when the class is first used, and is shared
        /// by the reader methods.
        /// </summary>
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();
        private int applicantCourseOfStudyId;
        private string applicantId;
        private string courseOfStudy;
        private string term;
        private string fullOrPartTime;
        private string calvevanGrad;


        public int ApplicantCourseOfStudyId
        {
            get { return applicantCourseOfStudyId; }
            set { applicantCourseOfStudyId = value; }
        }

        public string ApplicantId
        {
            get { return applicantId; }
            set { applicantId = value; }
        }

        public string CourseOfStudy
        {
            get { return courseOfStudy; }
            set { courseOfStudy = value; }
        }

        public string Term
        {
            get { return term; }
            set { term = value; }
        }

        public string FullOrPartTime
        {
            get { return fullOrPartTime; }
            set { fullOrPartTime = value; }
        }

        public string CalvevanGrad
        {
            get { return calvevanGrad; }
            set { calvevanGrad = value; }
        }

        public int Save()
        {
            return Save(this);
        }

        public static int Save(ApplicantCourseOfStudy acs)
        {
            log.Debug("Entering Save ApplicantCourseOfStudy");
            int recordCount = -1;
            // An id below 1 means the object does not know its row yet, so a matching row is
            // looked for by natural key. The result is written back into the object.
            if (acs.ApplicantCourseOfStudyId < 1)
            {
                acs.ApplicantCourseOfStudyId = GetApplicantCourseOfStudyIdFromApplicantIdCourseAndTerm(acs.ApplicantId, acs.CourseOfStudy, acs.Term);
            }

            // For example, a new object with id 0 whose applicant, course and term already exist
            // as row 42 gets id 42 and is updated. If no row matches, the lookup returns -1 and
            // the object is inserted.
            if (acs.ApplicantCourseOfStudyId > 0)
            {
                recordCount = acs.Update();
            }
            else
            {
                recordCount = acs.Insert();
            }
            return recordCount;
        }

        private int Insert()
        {
            log.Debug("Entering Insert ApplicantCourseOfStudy");
            String sql = "Query never got built";
            try
            {
                sql = @"INSERT INTO applicantCourseOfStudy (applicantId, courseOfStudy, term, fullOrPartTime, calvevanGrad) ";
                // The value strings are split across statements, but together they form five
                // quoted literals in the column order of the INSERT list.
                sql += @" VALUES ('" + Escape(ApplicantId) + @"', '" + Escape(CourseOfStudy) + @"', '" + Escape(Term) + @"', '" + Escape(FullOrPartTime);
                sql += @"', '" + Escape(CalvevanGrad) + @"')";
                return Utility.ExecuteNonQuery(sql);
            }
            catch (Exception e)
            {
                log.Error("Error inserting ApplicantCourseOfStudy ", e);
                log.Error(sql);
                return -1;
            }
        }

        private int Update()
        {
            log.Debug("Entering Update applicantCourseOfStudy");
            String sql = "Query never got built";
            try
            {
                sql = @"UPDATE applicantCourseOfStudy SET applicantId = '" + Escape(ApplicantId) + @"', courseOfStudy = '" + Escape(CourseOfStudy);
                sql += @"', term = '" + Escape(Term) + @"', fullOrPartTime = '" + Escape(FullOrPartTime) + @"', calvevanGrad = '" + Escape(CalvevanGrad);
                // The numeric id is wrapped in quotes in the WHERE clause, and the database
                // compares it against the integer column.
                sql += @"' WHERE applicantCourseOfStudyId = '";
                sql += ApplicantCourseOfStudyId + "'";
                return Utility.ExecuteNonQuery(sql);
            }
            catch (Exception e)
            {
                log.Error("Error updating applicantCourseOfStudy ", e);
                log.Error(sql);
                return -1;
            }
        }

        /// <summary>
        /// Looks up the stored row by applicant, course and term, then either inserts the incoming
        /// record or updates only fullOrPartTime and calvevanGrad where they differ. Returns the
        /// insert or update result, or -2 when nothing differs.
        /// </summary>
        internal static int ImportApplicantCourseOfStudyRecordFromArgos(ApplicantCourseOfStudy acs)
        {
            int recordCount = -1;
            ApplicantCourseOfStudy acsDb = GetApplicantCourseOfStudyByApplicantCourseOfStudyId(GetApplicantCourseOfStudyIdFromApplicantIdCourseAndTerm(acs.ApplicantId, acs.CourseOfStudy, acs.Term));
            // When no row is found, the lookup passes -1 and the loader returns a blank object
            // whose id is 0. That is how the insert case is recognised.
            if (acsDb.ApplicantCourseOfStudyId < 1)
            {
                // Add new record
                recordCount = acs.Insert();
            }
            else
            {
                int updateCount = 0;
                string sql = @"UPDATE applicantCourseOfStudy SET ";
                // The incoming FullOrPartTime and CalvevanGrad must be non-null, because Equals is
                // called on them.
                if (!acs.FullOrPartTime.Equals(acsDb.FullOrPartTime))
                {
                    sql += @"fullOrPartTime = '" + Escape(acs.FullOrPartTime) + "', ";
                    updateCount++;
                }
                if (!acs.CalvevanGrad.Equals(acsDb.CalvevanGrad))
                {
                    sql += @"calvevanGrad = '" + Escape(acs.CalvevanGrad) + "', ";
                    updateCount++;
                }
               
                if (updateCount > 0)
                {
                    // This removes the trailing comma and space left by the last SET clause. For
                    // example, "SET calvevanGrad = 'Y', " becomes "SET calvevanGrad = 'Y'".
                    sql = sql.Substring(0, sql.Length - 2);
                    sql += @" WHERE applicantCourseOfStudyID = '" + acsDb.ApplicantCourseOfStudyId + @"';";
                    recordCount = Utility.ExecuteNonQuery(sql);
                }
                else
                {
                    // -2 marks a row that already matches, which is distinct from the -1 failure
                    // code.
                    recordCount = -2;
                }
            }
            return recordCount;
        }
        #region Private Methods



        /// <summary>
        /// Returns the id of the row matching all three values, or -1 when no row is found or the
        /// scalar result cannot be parsed as an integer.
        /// </summary>
        private static int GetApplicantCourseOfStudyIdFromApplicantIdCourseAndTerm(string applicantId, string courseOfStudy, string term)
        {
            int acsId;

            String selectStatement = "SELECT ApplicantCourseOfStudyId FROM ApplicantCourseOfStudy WHERE ApplicantId = '" + Escape(applicantId);
            selectStatement += @"' AND courseOfStudy = '" + Escape(courseOfStudy) + "' AND term = '" + Escape(term) + "'";
            Object obj = Utility.ExecuteScalar(selectStatement);

            if (obj == null || !Int32.TryParse(obj.ToString(), out acsId))
            {
                acsId = -1;
            }
            return acsId;
        }

        /// <summary>
        /// Never returns null. On no match or a SQL error, the caller receives a new, empty object
        /// whose id is 0.
        /// </summary>
        private static ApplicantCourseOfStudy GetApplicantCourseOfStudyByApplicantCourseOfStudyId(int applicantCourseOfStudyId)
        {
            string selectStatement = @"SELECT applicantCourseOfStudyId, applicantId, courseOfStudy, term, fullOrPartTime, calvevanGrad ";
            selectStatement += @" FROM ApplicantCourseOfStudy WHERE applicantCourseOfStudyId = '" + applicantCourseOfStudyId + @"';";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(selectStatement, conn);
            SqlDataReader reader = null;

            // This default is returned unchanged if the query fails or finds no row.
            ApplicantCourseOfStudy acs = new ApplicantCourseOfStudy();

            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    List<ApplicantCourseOfStudy> acsList = BuildCollection(reader);
                    if (acsList != null && acsList.Count > 0)
                    {
                        acs = acsList[0];
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("SQL error", e);
            }

            // The connection is closed here, after the catch block, so it is released on both the
            // success and the error path.
            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }
            return acs;
        }

        /// <summary>
        /// Returns every course-of-study row for one applicant, or an empty list on no match or
        /// error.
        /// </summary>
        protected static List<ApplicantCourseOfStudy> GetApplicantCourseOfStudyByApplicantId(string applicantId)
        {
            string selectStatement = @"SELECT applicantCourseOfStudyId, applicantId, courseOfStudy, term, fullOrPartTime, calvevanGrad ";
            selectStatement += @" FROM ApplicantCourseOfStudy WHERE applicantId = '" + Escape(applicantId) + @"';";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(selectStatement, conn);
            SqlDataReader reader = null;

            List<ApplicantCourseOfStudy> acsList = new List<ApplicantCourseOfStudy>();

            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    acsList = BuildCollection(reader);
                }
            }
            catch (Exception e)
            {
                log.Error("SQL error", e);
            }

            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }
            return acsList;
        }

        /// <summary>
        /// Reads all remaining rows. The property mapping depends on the column order of the SELECT
        /// statements above.
        /// </summary>
        private static List<ApplicantCourseOfStudy> BuildCollection(SqlDataReader reader)
        {
            List<ApplicantCourseOfStudy> acsList = new List<ApplicantCourseOfStudy>();

            while (reader.Read())
            {
                ApplicantCourseOfStudy acs = new ApplicantCourseOfStudy();

                acs.ApplicantCourseOfStudyId = reader.SafeGetInt32(0);
                acs.ApplicantId = reader.SafeGetString(1, "", true);
                acs.CourseOfStudy = reader.SafeGetString(2, "", true);
                acs.Term = reader.SafeGetString(3, "", true);
                acs.FullOrPartTime = reader.SafeGetString(4, "", true);
                acs.CalvevanGrad = reader.SafeGetString(5, "", true);

                acsList.Add(acs);
            }
            return acsList;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. A null value
        /// stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion


        /// <summary>
        /// Sets the applicant's InTaaccct flag from the program's isTaaccct flag. Returns true when
        /// no change is needed or the update succeeds, and false only if the update throws.
        /// </summary>
        internal bool IsInTaaccctUpdate(string calvevanProgramName, DateTime termStart)
        {
            //  Don't update if the problem is already fixed.
            // This check saves time during an update
            Applicant appl = Applicant.GetApplicantByApplicantId(ApplicantId);

            // An applicant modified after the term start is treated as already current and is left
            // untouched.
            if (appl.DateModified > termStart)
            {
                //  This is already good, return
                return true;
            }

            // is the program in TAACCCT?
            bool isTaaccct = Programs.IsInTaaccct(calvevanProgramName);

            // Converts the program flag into the YesNo enumeration value stored in the Applicant
            // table.
            int iNewIsInTaaccctVal = isTaaccct ? (int)dravavioEnumerations.YesNo.yes : (int)dravavioEnumerations.YesNo.no;

            // Get current isInTaaccct value
            bool bCurrentTaaccctVal = appl.InTaaccct == (int)dravavioEnumerations.YesNo.yes;

            // If the stored flag already matches the program flag, no write is made and
            // DateModified stays as it is.
            if (isTaaccct == bCurrentTaaccctVal)
            {
                return true;
            }

            // DateModified is also stamped, so a later call for the same term takes the early
            // return above.
            string updateStatement = @"UPDATE Applicant SET InTaaccct = " + iNewIsInTaaccctVal + @", DateModified = GETDATE() WHERE ApplicantId = '" + Escape(ApplicantId) + @"'";

            try
            {
                Utility.ExecuteNonQuery(updateStatement);
                return true;
            }
            catch (Exception e)
            {
                log.Error("SQL error ", e);
                log.Error("Query= " + updateStatement);
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the applicant's program participation exit date is later than the
        /// term start.
        /// </summary>
        private bool UpdateStatus(DateTime termStart)
        {
            //  Never update if what we have is newer than the current term
            ProgramParticipation pp = ProgramParticipation.GetProgramParticipationByAppId(this.ApplicantId);

            //  This is already good, return
            if (pp.ExitDate > termStart)
            {
                return true;
            }

            return false;
        }
    }
}
