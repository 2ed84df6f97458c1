/*
 * Copies participant enrollment rows from [Participant Tracking-Participants] into the Applicant
 * and ApplicantCaseManager tables. GetAllParticipantTrackingParticipants reads the source rows in
 * [BannerID] order, BuildCollection maps them by position, and
 * ImportAllParticipantTrackingParticipants saves each one. Save looks the applicant up in
 * [Applicant] and runs Update only when a match exists. The import counts the misses and returns a
 * summary that lists their ids.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;

namespace dravavio.Entity
{
    public class ParticipantTrackingParticipants
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        public string ApplicantId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime EnrollmentDate { get; set; }
        public bool InTaaccct { get; set; }
        public bool AnotherGrantId { get; set; }

        public string Save()
        {
            return ParticipantTrackingParticipants.Save(this);
        }

        /// <summary>
        /// The returned id shows only that the applicant was found. A failed update is logged
        /// inside Update and does not change it.
        /// </summary>
        public static string Save(ParticipantTrackingParticipants ptp)
        {
            string ptpId = GetPtpId(ptp);
            if (!string.IsNullOrWhiteSpace(ptpId))
            {
                ParticipantTrackingParticipants.Update(ptp);
            }
            return ptpId;
        }

        static string Update(ParticipantTrackingParticipants ptp)
        {
            string Id = "";
            string applicantId = SqlDataReaderExtensions.EscapeSqlLiteral(ptp.ApplicantId);
            // EnrollmentDate is formatted as yyyy-MM-dd. A source date that was null or unparsable
            // arrives here as DateTime's default and is formatted as 0001-01-01.
            string updateString = "UPDATE Applicant SET EnrollmentDate = '" + ptp.EnrollmentDate.ToString("yyyy-MM-dd");
            updateString += "', InTaaccct = " + ((ptp.InTaaccct) ? 1 : 0) + " WHERE [ApplicantId] = '" + applicantId + "';";
            // Both UPDATE statements are sent in one string, each ending in a semicolon. Here the
            // flags are written as 1 or 0, not as the yes/no enumeration that the employment
            // import uses for Incumbent.
            updateString += "UPDATE ApplicantCaseManager SET AnotherGrantId = " + ((ptp.AnotherGrantId) ? 1 : 0);
            updateString += " WHERE [ApplicantId] = '" + applicantId + "';";
            try
            {
                // Both statements are sent in one call, so a logged failure leaves Id empty
                // whichever statement failed.
                Utility.ExecuteNonQuery(updateString);
                Id = ptp.ApplicantId;
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            return Id;
        }

        static string GetPtpId(ParticipantTrackingParticipants ptp)
        {
            string Id = "";
            string query = "SELECT [ApplicantId] FROM [Applicant] WHERE [ApplicantId] = '";
            query += SqlDataReaderExtensions.EscapeSqlLiteral(ptp.ApplicantId) + "';";
            object ApplicantIdDb = Utility.ExecuteScalar(query);
            if (ApplicantIdDb != null)
            {
                Id = ApplicantIdDb.ToString();
            }
            return Id;
        }

        public static List<ParticipantTrackingParticipants> GetAllParticipantTrackingParticipants()
        {
            List<ParticipantTrackingParticipants> parts = new List<ParticipantTrackingParticipants>();
            string cmdText = "SELECT [BannerID],[First Name],[Last Name],[Enrollment Date]";
            // Index 4 is the another-grant column and index 5 the TAACCCT column. BuildCollection
            // relies on this order and reads them into AnotherGrantId and InTaaccct.
            cmdText += ",[In another grant?  y/n],[In TAACCCT program of study? y/n] FROM [Participant Tracking-Participants]";
            // Because of this ordering, the import processes rows by [BannerID], and the not-found
            // ids in its summary appear in that order.
            cmdText += " order by [BannerID]";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(cmdText, conn);
            SqlDataReader reader = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                // No rows, or a logged exception, leaves the empty list created above.
                if (reader.HasRows)
                {
                    parts = BuildCollection(reader);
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
            return parts;
        }

        private static List<ParticipantTrackingParticipants> BuildCollection(SqlDataReader reader)
        {
            List<ParticipantTrackingParticipants> parts = new List<ParticipantTrackingParticipants>();
            while (reader.Read())
            {
                ParticipantTrackingParticipants rtn = new ParticipantTrackingParticipants();
                rtn.ApplicantId = reader.SafeGetString( 0, "");
                rtn.FirstName = reader.SafeGetString( 1, "");
                rtn.LastName = reader.SafeGetString( 2, "");
                // A null column falls back to DateTime's default.
                rtn.EnrollmentDate = reader.SafeGetDateTime( 3);
                rtn.AnotherGrantId = reader.SafeGetBool( 4, false);
                rtn.InTaaccct = reader.SafeGetBool( 5, false);
                parts.Add(rtn);
            }
            return parts;
        }

        internal static string ImportAllParticipantTrackingParticipants()
        {
            string returnString = "";
            int CountAll = 0;
            int CountNotFound = 0;
            List<ParticipantTrackingParticipants> allParticipants = ParticipantTrackingParticipants.GetAllParticipantTrackingParticipants();
            foreach (ParticipantTrackingParticipants ptp in allParticipants)
            {
                string id = ptp.Save();
                // An empty id means there is no matching applicant. The id is then added to the
                // summary on its own line, followed by a comma.
                if (string.IsNullOrWhiteSpace(id))
                {
                    returnString += "\n" + ptp.ApplicantId + ", ";
                    CountNotFound++;
                }
                CountAll++;
            }
            // Example: with 5 rows and 2 misses, the summary begins "Of 5 Participant records
            // processed, 2 records were not found. " and then lists both ids.
            string summaryString =
                    String.Format("Of {0} Participant records processed, {1} records were not found. ", CountAll, CountNotFound);
            summaryString += returnString;

            return summaryString;
        }
    }
}
