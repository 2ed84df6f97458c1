/*
 * Loads participants from the Applicant table into Applicant objects, either one by id or all of
 * them. Both public methods add a WHERE clause or nothing to the shared column list and hand the
 * query to Read. Read opens the command's connection and maps each row by column position through
 * the reader's SafeGet helpers. Any failure is logged, not thrown, so callers get whatever rows
 * were read before it, possibly none.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using log4net;

namespace dravavio.Entity
{
    /// <summary>
    /// A participant: one row of the Applicant table, keyed on ApplicantId.
    /// </summary>
    public class Applicant
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string ApplicantId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string TrainingLocation { get; set; }
        public DateTime EnrollmentDate { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string CourseOfStudy { get; set; }
        public DateTime EstGraduation { get; set; }
        public DateTime FirstClasses { get; set; }
        public string FirstTerm { get; set; }
        public int InTaaccct { get; set; }
        public DateTime DateModified { get; set; }

        /// <summary>
        /// Read reads these columns by index in this order, so adding, removing or moving one means
        /// changing the ordinals in Read as well.
        /// </summary>
        private const string SelectColumns = "SELECT ApplicantId, FirstName, LastName, TrainingLocation, EnrollmentDate, DateOfBirth, CourseOfStudy, "
            + "EstGraduation, FirstClasses, FirstTerm, InTaaccct, DateModified FROM Applicant";

        /// <summary>
        /// Never returns null. When no row matches, the result is a new instance with default values.
        /// </summary>
        public static Applicant GetApplicantByApplicantId(string appId)
        {
            List<Applicant> applicants = Read(SelectColumns + " WHERE ApplicantId = @ApplicantId;", appId);
            // Only the first row is used if more than one matches.
            return applicants.Count > 0 ? applicants[0] : new Applicant();
        }

        public static List<Applicant> GetApplicants()
        {
            // There is no WHERE clause here, so the @ApplicantId parameter that Read adds has no
            // effect on this query.
            return Read(SelectColumns + ";", null);
        }

        private static List<Applicant> Read(string sql, string appId)
        {
            List<Applicant> applicants = new List<Applicant>();
            SqlCommand cmd = Utility.GetSqlCommand(sql);
            // The parameter is added for both queries, and a null id is sent as an empty string.
            cmd.Parameters.AddWithValue("@ApplicantId", appId ?? "");
            try
            {
                cmd.Connection.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    Applicant app = new Applicant();
                    app.ApplicantId = reader.SafeGetString(0);
                    app.FirstName = reader.SafeGetString(1);
                    app.LastName = reader.SafeGetString(2);
                    app.TrainingLocation = reader.SafeGetString(3);
                    app.EnrollmentDate = reader.SafeGetDateTime(4);
                    app.DateOfBirth = reader.SafeGetDateTime(5);
                    app.CourseOfStudy = reader.SafeGetString(6);
                    app.EstGraduation = reader.SafeGetDateTime(7);
                    app.FirstClasses = reader.SafeGetDateTime(8);
                    app.FirstTerm = reader.SafeGetString(9);
                    // 0 is passed as the fallback, which is neither YesNo value (1 yes, 2 no).
                    app.InTaaccct = reader.SafeGetInt32(10, 0);
                    app.DateModified = reader.SafeGetDateTime(11);
                    applicants.Add(app);
                }
            }
            catch (Exception ex)
            {
                // The error is swallowed, and applicants already added stay in the returned list.
                log.Error("Applicant SQL error", ex);
            }
            // This sits after the catch, so it also runs when the read failed.
            Utility.CloseSqlCommand(cmd);
            return applicants;
        }
    }
}
