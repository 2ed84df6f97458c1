/*
 * Reads rows from the ApplicantCredential table and turns them into one object per applicant, with
 * four date slots for credential ids 1 to 4 and a comma-separated text of the names of every other
 * credential. There are two kinds of query, each with its own row builder. The plain queries
 * return one row per credential, and BuildCollection merges consecutive rows that share an
 * applicant. The flattening queries do that merge in SQL with a UNION and a per-applicant MAX, so
 * BuildFlattenedCollection only maps each row. Single-applicant lookups return an empty object,
 * not null, when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using log4net;

namespace dravavio.Entity
{
    public class ApplicantCredentialWS
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        public string ApplicantId { get; set; }
        /// <summary>
        /// These four dates hold DateAttained for credential ids 1, 2, 3 and 4 in that order; each
        /// stays default(DateTime) when the applicant has no credential of that id.
        /// </summary>
        public DateTime IAM { get; set; }
        public DateTime PLC { get; set; }
        public DateTime IE { get; set; }
        public DateTime IM { get; set; }
        /// <summary>
        /// Names of the other credentials joined with ", "; BuildCollection leaves it unset when
        /// the applicant has none.
        /// </summary>
        public string Credentials { get; set; }

        /// <summary>
        /// The query is filtered to one applicant, so BuildCollection gets rows of a single id and
        /// returns at most one merged object; rows need no ordering here. With no matching rows the
        /// caller gets a fresh object whose ApplicantId is null.
        /// </summary>
        internal static ApplicantCredentialWS GetApplicantCredentialByApplicantId(string app)
        {
            ApplicantCredentialWS appCred = new ApplicantCredentialWS();
            string qryString = "SELECT ApplicantId, DateAttained, CredentialNameId, (SELECT CredentialNameDescription FROM CredentialNameLookUp l WHERE l.CredentialNameId = ApplicantCredential.CredentialNameId) FROM ApplicantCredential WHERE ApplicantId = @app;";
            SqlCommand cmd = Utility.GetSqlCommand(qryString);
            // A null id is sent as DBNull, and ApplicantId = NULL matches no row, so the result is
            // then the empty object.
            cmd.Parameters.AddWithValue("@app", (object)app ?? DBNull.Value);
            try
            {
                cmd.Connection.Open();
                SqlDataReader reader = cmd.ExecuteReader();

                List<ApplicantCredentialWS> appCreds = BuildCollection(reader);

                if (appCreds.Count > 0) appCred = appCreds[0];
            }
            finally
            {
                // Runs in finally, so the command is closed even when Open or ExecuteReader
                // throws; the exception still reaches the caller.
                Utility.CloseSqlCommand(cmd);
            }
            return appCred;
        }

        /// <summary>
        /// Gives the same result shape as GetApplicantCredentialByApplicantId, but it counts only
        /// credentials whose DateAttained is strictly before endDate, and the merge happens in SQL.
        /// A credential attained on endDate itself is left out.
        /// </summary>
        internal static ApplicantCredentialWS GetApplicantCredentialByApplicantIdBefore(string app, DateTime endDate)
        {
            ApplicantCredentialWS appCred = new ApplicantCredentialWS();
            // The inner UNION yields one row per credential of id 1 to 4, with its date in exactly
            // one of four columns and nulls in the rest, plus one row per applicant carrying the
            // joined names of credentials above id 4. Grouping by applicant and taking MAX of each
            // column folds these into one row; MAX ignores the nulls and keeps the latest date
            // when an id repeats.
            string qryString = "SELECT ApplicantId, MAX(z.IAM) AS IAM, MAX(z.PLC) AS PLC, MAX(z.IEC) AS IEC, MAX(z.IMC) AS IMC, MAX(z.Credentials) AS Credentials FROM ";
            // endDate is inlined as yyyy-MM-dd text, so its time of day is dropped and the cut-off
            // is the start of that day.
            qryString += " (SELECT ApplicantId, DateAttained AS IAM, null AS PLC, null AS IEC, null AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 1 AND DateAttained < '" + endDate.ToString("yyyy-MM-dd") + "' UNION ";
            qryString += "SELECT ApplicantId, null AS IAM, DateAttained AS PLC, null AS IEC, null AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 2 AND DateAttained < '" + endDate.ToString("yyyy-MM-dd") + "' UNION ";
            qryString += "SELECT ApplicantId, null AS IAM, null AS PLC, DateAttained AS IEC, null AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 3 AND DateAttained < '" + endDate.ToString("yyyy-MM-dd") + "' UNION ";
            qryString += "SELECT ApplicantId, null AS IAM, null AS PLC, null AS IEC, DateAttained AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 4 AND DateAttained < '" + endDate.ToString("yyyy-MM-dd") + "' UNION ";
            qryString += "SELECT x.ApplicantId, null AS IAM, null AS PLC, null AS IEC, null AS IMC, x.Credent AS 'Credentials' FROM ";
            qryString += "(SELECT y.ApplicantId, y.creds AS Credent FROM ";
            // FOR XML PATH('') with the [data()] alias concatenates the matching descriptions with
            // single spaces between them, and replace then turns every space in that text into ",
            // ".
            qryString += "(SELECT ApplicantId, creds = replace((SELECT ";
            qryString += "(SELECT CredentialNameDescription FROM CredentialNameLookUp WHERE CredentialNameId = a2.CredentialNameId) AS [data()] ";
            // The same date cut-off applies to the joined list, so a later-attained credential
            // above id 4 is not named.
            qryString += " FROM [ApplicantCredential] a2 WHERE  a2.[ApplicantId] = a.[ApplicantId] AND a2.CredentialNameId > 4 AND DateAttained < '" + endDate.ToString("yyyy-MM-dd");
            qryString += "' ORDER BY a2.ApplicantId FOR xml path('')), ' ', ', ') FROM ApplicantCredential a WHERE a.ApplicantId IS NOT NULL ";
            // An applicant with no credential above id 4 gets a null list, and the IS NOT NULL
            // filter drops that row, so only date rows remain for that applicant.
            qryString += " GROUP BY [ApplicantId]) y WHERE y.creds IS NOT NULL) x ) z ";
            // HAVING picks the applicant only after grouping, so the inner selects still run over
            // all applicants.
            qryString += " GROUP BY z.ApplicantId HAVING z.ApplicantId = @app;";
            SqlCommand cmd = Utility.GetSqlCommand(qryString);
            cmd.Parameters.AddWithValue("@app", (object)app ?? DBNull.Value);
            cmd.Connection.Open();
            try
            {
                SqlDataReader reader = cmd.ExecuteReader();
                List<ApplicantCredentialWS> appCreds = BuildFlattenedCollection(reader);
                if (appCreds.Count > 0) appCred = appCreds[0];
            }
            catch (Exception ex)
            {
                // Read errors are logged and not rethrown, so the caller then gets the empty
                // object instead of an exception.
                log.Error("GetApplicantCredentialByApplicantIdBefore error ", ex);
            }

            Utility.CloseSqlCommand(cmd);
            return appCred;
        }


        /// <summary>
        /// Returns one flattened object for each applicant over all credentials, using the same
        /// query as GetApplicantCredentialByApplicantIdBefore without the date cut-off or the
        /// HAVING filter.
        /// </summary>
        internal static List<ApplicantCredentialWS> GetFlattenedApplicantCredentials(string app)
        {
            string qryString = "SELECT ApplicantId, MAX(z.IAM) AS IAM, MAX(z.PLC) AS PLC, MAX(z.IEC) AS IEC, MAX(z.IMC) AS IMC, MAX(z.Credentials) AS Credentials FROM ";
            qryString += " (SELECT ApplicantId, DateAttained AS IAM, null AS PLC, null AS IEC, null AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 1 UNION ";
            qryString += "SELECT ApplicantId, null AS IAM, DateAttained AS PLC, null AS IEC, null AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 2 UNION ";
            qryString += "SELECT ApplicantId, null AS IAM, null AS PLC, DateAttained AS IEC, null AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 3 UNION ";
            qryString += "SELECT ApplicantId, null AS IAM, null AS PLC, null AS IEC, DateAttained AS IMC, null AS 'Credentials' FROM ApplicantCredential WHERE CredentialNameId = 4 UNION ";
            qryString += "SELECT x.ApplicantId, null AS IAM, null AS PLC, null AS IEC, null AS IMC, x.Credent AS 'Credentials' FROM ";
            qryString += "(SELECT y.ApplicantId, y.creds AS Credent FROM ";
            qryString += "(SELECT ApplicantId, creds = replace((SELECT ";
            qryString += "(SELECT CredentialNameDescription FROM CredentialNameLookUp WHERE CredentialNameId = a2.CredentialNameId) AS [data()] ";
            qryString += " FROM [ApplicantCredential] a2 WHERE  a2.[ApplicantId] = a.[ApplicantId] AND a2.CredentialNameId > 4 ";
            qryString += " ORDER BY a2.ApplicantId FOR xml path('')), ' ', ', ') FROM ApplicantCredential a WHERE a.ApplicantId IS NOT NULL ";
            qryString += " GROUP BY [ApplicantId]) y WHERE y.creds IS NOT NULL) x ) z ";
            qryString += " GROUP BY z.ApplicantId;";
            SqlCommand cmd = Utility.GetSqlCommand(qryString);
            cmd.Connection.Open();
            SqlDataReader reader = cmd.ExecuteReader();

            List<ApplicantCredentialWS> appCreds = BuildFlattenedCollection(reader);

            Utility.CloseSqlCommand(cmd);
            return appCreds;
        }

        /// <summary>
        /// Maps columns by position: 0 is the id, 1 to 4 are the four dates, and 5 is the joined
        /// names. It does no merging and relies on the GROUP BY to give one row per applicant.
        /// </summary>
        private static List<ApplicantCredentialWS> BuildFlattenedCollection(SqlDataReader reader)
        {
            List<ApplicantCredentialWS> appCreds = new List<ApplicantCredentialWS>();

            while (reader.Read())
            {
                ApplicantCredentialWS appCred = new ApplicantCredentialWS();

                appCred.ApplicantId = reader.SafeGetString(0);
                appCred.IAM = reader.SafeGetDateTime(1, default(DateTime));
                appCred.PLC = reader.SafeGetDateTime(2, default(DateTime));
                appCred.IE = reader.SafeGetDateTime(3, default(DateTime));
                appCred.IM = reader.SafeGetDateTime(4, default(DateTime));
                appCred.Credentials = reader.SafeGetString(5);

                appCreds.Add(appCred);
            }

            return appCreds;
        }

        /// <summary>
        /// ORDER BY ApplicantId is required: BuildCollection merges only consecutive rows, so an
        /// unsorted result would split one applicant into several objects.
        /// </summary>
        internal static List<ApplicantCredentialWS> GetApplicantCredentials()
        {
            string qryString = "SELECT ApplicantId, DateAttained, CredentialNameId, (SELECT CredentialNameDescription FROM CredentialNameLookUp l WHERE l.CredentialNameId = ApplicantCredential.CredentialNameId) FROM ApplicantCredential ORDER BY ApplicantId";
            SqlCommand cmd = Utility.GetSqlCommand(qryString);
            cmd.Connection.Open();
            SqlDataReader reader = cmd.ExecuteReader();

            List<ApplicantCredentialWS> appCreds = BuildCollection(reader);

            Utility.CloseSqlCommand(cmd);
            return appCreds;
        }

        /// <summary>
        /// Expects rows of (applicant id, date, credential id, credential name). It starts a new
        /// object each time the id differs from the previous row and appends the finished one. For
        /// example, rows (A,d1,1,x), (A,d2,7,Foo), (A,d3,9,Bar), (B,d4,2,y) give A with IAM d1 and
        /// Credentials "Foo, Bar", then B with PLC d4.
        /// </summary>
        private static List<ApplicantCredentialWS> BuildCollection(SqlDataReader reader)
        {
            string prev = "";
            // Keeps the null appCred from being added when the first applicant starts.
            bool first = true;
            string creds = "";
            ApplicantCredentialWS appCred = null;
            List<ApplicantCredentialWS> appCreds = new List<ApplicantCredentialWS>();

            while (reader.Read())
            {
                if (!prev.Equals(reader.SafeGetString(0)))
                {
                    if (!first)
                    {
                        // Each name was appended with a trailing ", ", so the last two characters
                        // are cut: "Foo, Bar, " becomes "Foo, Bar".
                        if (creds.Length > 2)
                            appCred.Credentials = creds.Substring(0, creds.Length - 2);
                        appCreds.Add(appCred);
                    }
                    appCred = new ApplicantCredentialWS();
                    appCred.ApplicantId = reader.SafeGetString(0);
                    first = false;
                    // Reset for each applicant so names do not carry over from the previous one.
                    creds = "";
                    prev = reader.SafeGetString(0);
                }

                DateTime dt = reader.SafeGetDateTime(1, default(DateTime));
                string cred = reader.SafeGetString(3);
                // The third column is the credential id: ids 1 to 4 are the fixed credentials, as
                // in the flattening queries; any other goes into the joined list by its name.
                switch (reader.SafeGetInt32(2))
                {
                    case 1:
                        appCred.IAM = dt;
                        break;
                    case 2:
                        appCred.PLC = dt;
                        break;
                    case 3:
                        appCred.IE = dt;
                        break;
                    case 4:
                        appCred.IM = dt;
                        break;
                    default:
                        creds += cred + ", ";
                        break;
                }
            }

            // appCred is still null when the reader returned no rows, and the list then stays
            // empty; otherwise the last applicant, which no id change closed, is finished here.
            if (appCred != null)
            {
                if (creds.Length > 2)
                    appCred.Credentials = creds.Substring(0, creds.Length - 2);
                appCreds.Add(appCred);
            }

            return appCreds;
        }
    }
}
