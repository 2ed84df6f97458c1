/*
 * Stores coach case notes for applicants and reads them back. Save counts rows that are identical
 * in applicant, note text, date and coach initials. It inserts only when that count is below 1,
 * and it updates by id only when a local id is set and the count is below 1. Dates are sent as
 * yyyy-MM-dd strings, which drops any time of day from the value. Every query runs on a fresh
 * connection. Only GetCoachContacts and GetCaseNotesByApplicantId catch and log their own errors.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using log4net;
using System.Reflection;

namespace dravavio.Entity
{
    public class CaseLog
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Same configuration entry the other entity classes use. It is read once, when the class
        /// is first used.
        /// </summary>
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

		/// <summary>
		/// Row identity. Save treats a value above 0 as a row that already exists.
		/// </summary>
		private int _caseLogId;
        public int CaseLogId
        {
            get { return _caseLogId; }
            set { _caseLogId = value; }
        }

		private string _applicantId;
        public string ApplicantId
        {
            get { return _applicantId; }
            set { _applicantId = value; }
        }

		private string _caseLogNote;
        public string CaseLogNote
        {
            get { return _caseLogNote; }
            set { _caseLogNote = value; }
        }

		private System.DateTime _caseLogDate;
        public System.DateTime CaseLogDate
        {
            get { return _caseLogDate; }
            set { _caseLogDate = value; }
        }

		private string _coachInitials;
        public string CoachInitials
        {
            get { return _coachInitials; }
            set { _coachInitials = value; }
        }

		/// <summary>
		/// Filled from the coach initials on insert. Update never changes it.
		/// </summary>
		private string _lastEditCoach;
        public string LastEditCoach
        {
            get { return _lastEditCoach; }
            set { _lastEditCoach = value; }
        }

		/// <summary>
		/// Set from the server clock with GETDATE() on both insert and update.
		/// </summary>
		private System.DateTime _lastEditDate;
        public System.DateTime LastEditDate
        {
            get { return _lastEditDate; }
            set { _lastEditDate = value; }
        }

        /// <summary>
        /// The value returned is a count of matching notes, not an id. So on insert, it is the
        /// match count after the insert, normally 1. With a local id, an update runs only when no
        /// identical note exists, and the method then returns 0.
        /// </summary>
        public static int Save(CaseLog c)
        {
            // no ID was sent try to find one in serverside
            int retVal = c.CountMatchingCaseLogs();
            // The count of identical rows, not the id, decides whether anything is written. A
            // count of -1 from a parse failure is treated as no match. With an id and a count of 1
            // or more, nothing is written and the count is returned.
            if (c.CaseLogId > 0)
            {
                // found a local ID
                // now check case log itself
                if (retVal < 1)
                {
                    // since the case log itself was not found, update 
                    c.Update();
                }
            }
            else
            // no local ID
            {
                // With no local id and an identical note already on file, nothing is written and
                // the existing count, 1 or more, is returned.
                if (retVal < 1)
                {// no ID returned, therefore not an update, do the insert and finanly do all the -1 work after
                    retVal = c.Insert();
                    if (retVal == 1)
                    {
                        retVal = c.CountMatchingCaseLogs();
                    }
                    else
                    {
                        retVal = -1;
                    }
                }
            }

            return retVal;

        }

        private int Insert()
        {
            string query = "INSERT INTO CaseLog ([ApplicantId],[CaseLogNote],[CaseLogDate],[CoachInitials],[LastEditCoach],[LastEditDate])";
            int ret;
            query = query + " VALUES (@applicantId, @caseLogNote, @caseLogDate";
            query = query + ", @coachInitials, @coachInitials, GETDATE())";
            ret = ExecuteNonQuery(query,
                CreateParameter("@applicantId", this.ApplicantId),
                CreateParameter("@caseLogNote", this.CaseLogNote),
                CreateParameter("@caseLogDate", this.CaseLogDate.ToString("yyyy-MM-dd")),
                CreateParameter("@coachInitials", this.CoachInitials));
            return ret;
        }

        /// <summary>
        /// Rewrites the note, date, initials and ApplicantId of the row with this id, and leaves
        /// LastEditCoach out of the SET list. The returned row count is ignored by Save.
        /// </summary>
        private int Update()
        {
            string query = "UPDATE CaseLog SET [CaseLogNote] = @caseLogNote, CaseLogDate = @caseLogDate";
            query = query + ", CoachInitials = @coachInitials, ApplicantId = @applicantId, LastEditDate = GETDATE() ";
            query = query + " WHERE [CaseLogId] = @caseLogId;";
            return ExecuteNonQuery(query,
                CreateParameter("@caseLogNote", this.CaseLogNote),
                CreateParameter("@caseLogDate", this.CaseLogDate.ToString("yyyy-MM-dd")),
                CreateParameter("@coachInitials", this.CoachInitials),
                CreateParameter("@applicantId", this.ApplicantId),
                CreateParameter("@caseLogId", this.CaseLogId));
        }

        /// <summary>
        /// Uses the same date formatting as Insert, so a note just inserted is counted. COUNT
        /// always returns one row, so result is not null. A value that does not parse gives -1.
        /// </summary>
        internal int CountMatchingCaseLogs()
        {
            int retVal;
            string query = "SELECT COUNT(CaseLogId) FROM CaseLog WHERE [ApplicantId] = @applicantId AND [CaseLogNote] = @caseLogNote";
            query = query + " AND [CaseLogDate] = @caseLogDate AND [CoachInitials] = @coachInitials;";

            object result = ExecuteScalar(query,
                CreateParameter("@applicantId", this.ApplicantId),
                CreateParameter("@caseLogNote", this.CaseLogNote),
                CreateParameter("@caseLogDate", this.CaseLogDate.ToString("yyyy-MM-dd")),
                CreateParameter("@coachInitials", this.CoachInitials));
            if (!int.TryParse(result.ToString(), out retVal))
                retVal = -1;
            return retVal;
        }

        /// <summary>
        /// Same query as CountMatchingCaseLogs, reduced to true when the count is not "0". Query
        /// errors are not caught.
        /// </summary>
        internal bool CheckForDuplicate()
        {
            string query = "SELECT COUNT(CaseLogId) FROM CaseLog WHERE [ApplicantId] = @applicantId AND [CaseLogNote] = @caseLogNote";
            query = query + " AND [CaseLogDate] = @caseLogDate AND [CoachInitials] = @coachInitials;";

            object result = ExecuteScalar(query,
                CreateParameter("@applicantId", this.ApplicantId),
                CreateParameter("@caseLogNote", this.CaseLogNote),
                CreateParameter("@caseLogDate", this.CaseLogDate.ToString("yyyy-MM-dd")),
                CreateParameter("@coachInitials", this.CoachInitials));
            return !result.ToString().Equals("0");
        }

        /// <summary>
        /// Errors are logged and give 0, which is the same result as having no contacts.
        /// </summary>
        static internal int GetCoachContacts(string applicantId, System.DateTime endDate)
        {
            int retVal = 0;
            string sql = "SELECT COUNT(CaseLogId) FROM CaseLog WHERE [ApplicantId] = @applicantId";
            sql += " AND CaseLogDate < @endDate;";
            try
            {
                object obj = ExecuteScalar(sql,
                    CreateParameter("@applicantId", applicantId),
                    CreateParameter("@endDate", endDate.ToString("yyyy-MM-dd")));
                // The count includes only notes dated strictly before endDate.
                if (!int.TryParse(obj.ToString(), out retVal))
                {
                    retVal = 0;
                }
            }
            catch (Exception ex)
            {
                log.Error("GetCoachContacts error ", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns null, not an empty list, when the applicant has no notes or the query fails, so
        /// callers must check for null. SELECT * relies on the table's column order matching the
        /// ordinals in BuildCollection.
        /// </summary>
        static internal List<CaseLog> GetCaseNotesByApplicantId(string appId)
        {
            string sql = "SELECT * FROM CaseLog WHERE ApplicantId = @applicantId;";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.Add(CreateParameter("@applicantId", appId));
            SqlDataReader reader = null;
            List<CaseLog> coll = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    coll = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }
            return coll;
        }

        #region Private Methods
        /// <summary>
        /// Ordinals 0 to 6 are CaseLogId, ApplicantId, CaseLogNote, CaseLogDate, CoachInitials,
        /// LastEditCoach and LastEditDate. Any SELECT feeding this method must return columns in
        /// that order.
        /// </summary>
        static private List<CaseLog> BuildCollection(SqlDataReader reader)
        {
            List<CaseLog> collControl = new List<CaseLog>();
            while (reader.Read())
            {
                CaseLog item = new CaseLog();

                item.CaseLogId = reader.SafeGetInt32(0, -1);
                item.ApplicantId = reader.SafeGetString(1, "", true);
                item.CaseLogNote = reader.SafeGetString(2, "", true);
                item.CaseLogDate = reader.SafeGetDateTime(3, DateTime.MinValue);
                item.CoachInitials = reader.SafeGetString(4, "", true);
                item.LastEditCoach = reader.SafeGetString(5, "", true);
                item.LastEditDate = reader.SafeGetDateTime(6, DateTime.MinValue);

                collControl.Add(item);
            }
            return collControl;
        }

        /// <summary>
        /// Users are keyed on the coach's initials. CONCAT turns NULL names into empty strings, and
        /// no match gives "".
        /// </summary>
        internal static string GetCoachByInitials(string cId)
        {
            // Exceptions from the query are not caught here and reach the caller.
            string coachName = "";
            string query = "SELECT CONCAT([FirstName], ' ', [LastName]) AS 'Name' FROM [Users] WHERE [UsersId] = @usersId;";
            object result = ExecuteScalar(query, CreateParameter("@usersId", cId));
            if (result != null)
            {
                coachName = result.ToString();
            }
            return coachName;
        }

        private static SqlParameter CreateParameter(string name, object value)
        {
            // Null values are sent as empty strings, so a null note or null initials only match
            // rows that hold "".
            return new SqlParameter(name, value ?? String.Empty);
        }

        /// <summary>
        /// Fresh connection for each call, disposed on return. Exceptions propagate to the caller.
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
        /// Returns rows affected, on its own connection. Exceptions propagate to the caller.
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
