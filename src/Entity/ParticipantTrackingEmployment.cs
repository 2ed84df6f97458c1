/*
 * Copies employment tracking rows from the [Participant Tracking-Employment] table into the case
 * management data. GetAllParticipantTrackingEmployment reads every source row, and BuildCollection
 * maps each row by column position into an instance. ImportAllParticipantTrackingEmployment then
 * calls Save on each one. Save runs Update only when the applicant exists in [Applicant]; Update
 * writes the Incumbent flag to ApplicantCaseManager and passes the other employment fields to
 * EmploymentRetention.Save.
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
    public class ParticipantTrackingEmployment
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once, when the class is first used; a missing entry makes that first use fail. Only
        /// the bulk read opens a connection with it, and the other queries go through Utility.
        /// </summary>
        static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        public string ApplicantId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Incumbent { get; set; }
        public double HourlySalary { get; set; }
        public string Employer { get; set; }
        public bool EmploymentVerified { get; set; }
        public string OccupationalCode { get; set; }
        public DateTime AdvancedPosition { get; set; }
        public bool FirstQuarter { get; set; }
        public bool SecondQuarter { get; set; }
        public bool ThirdQuarter { get; set; }


        public string Save()
        {
            return ParticipantTrackingEmployment.Save(this);
        }

        /// <summary>
        /// The returned id comes from the existence check, not from Update. It is non-empty
        /// whenever the applicant row exists, even if the update then logs an error, and empty
        /// means nothing was written.
        /// </summary>
        public static string Save(ParticipantTrackingEmployment pte)
        {
            string pteId = GetPteId(pte);
            if (!string.IsNullOrWhiteSpace(pteId))
            {
                ParticipantTrackingEmployment.Update(pte);
            }
            return pteId;
        }

        /// <summary>
        /// Returns the applicant id, or an empty string if the SQL failed. The EmploymentRetention
        /// save below runs in either case.
        /// </summary>
        static string Update(ParticipantTrackingEmployment pte)
        {
            string Id = "";
            // Incumbent is written as yes (1) when true and no (2) when false, not as 0.
            string updateString = "UPDATE ApplicantCaseManager SET Incumbent = " + (pte.Incumbent ? (int)dravavioEnumerations.YesNo.yes : (int)dravavioEnumerations.YesNo.no);
            updateString += " WHERE [ApplicantId] = '" + SqlDataReaderExtensions.EscapeSqlLiteral(pte.ApplicantId) + "';";
            try
            {
                Utility.ExecuteNonQuery(updateString);
                Id = pte.ApplicantId;
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            EmploymentRetention EmRt = new EmploymentRetention();
            EmRt.ApplicantId = pte.ApplicantId;
            EmRt.FirstQuarter = pte.FirstQuarter;
            EmRt.SecondQuarter = pte.SecondQuarter;
            EmRt.Employer = pte.Employer;
            EmRt.OccupationalCode = pte.OccupationalCode;
            EmRt.HourlySalary = pte.HourlySalary;
            EmRt.EmploymentVerified = pte.EmploymentVerified;
            EmRt.Save();

            return Id;
        }

        static string GetPteId(ParticipantTrackingEmployment pte)
        {
            string Id = "";
            string query = "SELECT [ApplicantId] FROM [Applicant] WHERE [ApplicantId] = '";
            // EscapeSqlLiteral doubles single quotes so that an id such as O'Neil stays inside the
            // quoted literal.
            query += SqlDataReaderExtensions.EscapeSqlLiteral(pte.ApplicantId) + "';";
            object ApplicantIdDb = Utility.ExecuteScalar(query);
            // A null scalar leaves the empty string, which Save treats as not found.
            if (ApplicantIdDb != null)
            {
                Id = ApplicantIdDb.ToString();
            }
            return Id;
        }

        public static List<ParticipantTrackingEmployment> GetAllParticipantTrackingEmployment()
        {
            List<ParticipantTrackingEmployment> emp = new List<ParticipantTrackingEmployment>();
            // The column order must match the indexes that BuildCollection reads: 0 is [BannerID]
            // for ApplicantId, 8 is [Promotion since start] for AdvancedPosition, and 10 is the
            // second-quarter flag.
            string cmdText = "SELECT [BannerID],[First Name],[Last Name],[Employed at Start],[Wages],[Employer]";
            cmdText += ",[Verified],[O*Net Code],[Promotion since start],[Working at 1st Quarter Follow-Up]";
            cmdText += ",[Working at 2nd Quarter Follow-Up] FROM [Participant Tracking-Employment]";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(cmdText, conn);
            SqlDataReader reader = null;
            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                // An empty table returns the empty list created above. So does an exception inside
                // BuildCollection, because the assignment never happens.
                if (reader.HasRows)
                {
                    emp = BuildCollection(reader);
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
            return emp;
        }

        private static List<ParticipantTrackingEmployment> BuildCollection(SqlDataReader reader)
        {
            List<ParticipantTrackingEmployment> emp = new List<ParticipantTrackingEmployment>();
            while (reader.Read())
            {
                ParticipantTrackingEmployment rtn = new ParticipantTrackingEmployment();
                rtn.ApplicantId = reader.SafeGetString( 0, "");
                rtn.FirstName = reader.SafeGetString( 1, "");
                rtn.LastName = reader.SafeGetString( 2, "");
                // Text values such as y/n are accepted, because SafeGetBool falls back to matching
                // Y, T or 1 when the column is not a bit.
                rtn.Incumbent = reader.SafeGetBool( 3, false);
                rtn.HourlySalary = reader.SafeGetDouble( 4, 0);
                rtn.Employer = reader.SafeGetString( 5, "");
                rtn.EmploymentVerified = reader.SafeGetBool( 6, false);
                rtn.OccupationalCode = reader.SafeGetString( 7, "");
                rtn.AdvancedPosition = reader.SafeGetDateTime( 8);
                rtn.FirstQuarter = reader.SafeGetBool( 9, false);
                rtn.SecondQuarter = reader.SafeGetBool( 10, false);
                // The source query has no third-quarter column, so imported rows always get false.
                rtn.ThirdQuarter = false;
                emp.Add(rtn);
            }
            return emp;
        }


        internal static string ImportAllParticipantTrackingEmployment()
        {
            string returnString = "";
            int CountAll = 0;
            int CountNotFound = 0;
            List<ParticipantTrackingEmployment> allEmployment = ParticipantTrackingEmployment.GetAllParticipantTrackingEmployment();
            foreach (ParticipantTrackingEmployment pte in allEmployment)
            {
                string id = pte.Save();
                // An empty id means the applicant was not in [Applicant]. The id is then added to
                // the summary on its own line, followed by a comma.
                if (string.IsNullOrWhiteSpace(id))
                {
                    returnString += "\n" + pte.ApplicantId + ", ";
                    CountNotFound++;
                }
                CountAll++;
            }
            // Example: three rows where only A1 is missing give "Of 3 Employment records
            // processed, 1 records were not found. " followed by a newline and "A1, ".
            string summaryString = 
                    String.Format("Of {0} Employment records processed, {1} records were not found. ",CountAll, CountNotFound);
            summaryString += returnString;

            return summaryString;
        }
    }
}
