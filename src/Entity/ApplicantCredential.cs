/*
 * Reads applicant credential rows from SQL Server through Utility helpers, turns each row into an
 * ApplicantCredential, and looks up a credential's descriptive text by its name id. Both list
 * queries build a command, open its connection, map the reader with BuildCollection and close the
 * command through Utility.CloseSqlCommand in a finally block, so it is closed even when the read
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;

namespace dravavio.Entity
{
    public class ApplicantCredential
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once when the class is first used; if the entry is absent, the indexer yields null
        /// and ToString throws during type initialization.
        /// </summary>
        private static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        private int _ApplicantCredentialId;
        private string _ApplicantId;
        private DateTime _DateAttained;
        private int _CredentialNameId;

        public int ApplicantCredentialId
        {
            get { return _ApplicantCredentialId; }
            set { _ApplicantCredentialId = value; }
        }

        public string ApplicantId
        {
            get { return _ApplicantId; }
            set { _ApplicantId = value; }
        }

        public DateTime DateAttained
        {
            get { return _DateAttained; }
            set { _DateAttained = value; }
        }

        public int CredentialNameId
        {
            get { return _CredentialNameId; }
            set { _CredentialNameId = value;}
        }

        /// <summary>
        /// Delegates to the static overload and returns whatever row count it reports.
        /// </summary>
        internal int Save()
        {
            return Save(this);
        }

        private static int Save(ApplicantCredential ac)
        {
            int rowsAffected = -1;

            return rowsAffected;
        }

        /// <summary>
        /// Returns every row of the table, or an empty list when the table has none.
        /// </summary>
        internal static List<ApplicantCredential> GetApplicantCredentials()
        {
            string sqlCommand = @"SELECT ApplicantCredentialId, ApplicantId, DateAttained, CredentialNameId FROM ApplicantCredential;";

            SqlCommand command = Utility.GetSqlCommand(sqlCommand);
            try
            {
                command.Connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                List<ApplicantCredential> collection = BuildCollection(reader);

                return collection;
            }
            finally
            {
                Utility.CloseSqlCommand(command);
            }
        }

        internal static List<ApplicantCredential> GetApplicantCredentialByApplicantId(string appId)
        {
            string sqlCommand = @"SELECT ApplicantCredentialId, ApplicantId, DateAttained, CredentialNameId FROM ApplicantCredential WHERE ApplicantId = @ApplicantId;";

            SqlCommand command = Utility.GetSqlCommand(sqlCommand);
            // A null id is sent as an empty string, so the query still runs and matches only rows
            // whose ApplicantId is empty.
            command.Parameters.AddWithValue("@ApplicantId", appId ?? "");
            try
            {
                command.Connection.Open();
                SqlDataReader reader = command.ExecuteReader();
                List<ApplicantCredential> collection = BuildCollection(reader);

                return collection;
            }
            finally
            {
                Utility.CloseSqlCommand(command);
            }
        }

        /// <summary>
        /// Columns are read by ordinal, so both SELECT statements must keep the order
        /// ApplicantCredentialId, ApplicantId, DateAttained, CredentialNameId.
        /// </summary>
        private static List<ApplicantCredential> BuildCollection(SqlDataReader reader)
        {
            List<ApplicantCredential> collection = new List<ApplicantCredential>();

            while (reader.Read())
            {
                ApplicantCredential ac = new ApplicantCredential();
                ac.ApplicantCredentialId = reader.SafeGetInt32(0, -1);
                ac.ApplicantId = reader.SafeGetString(1, "", true);
                ac.DateAttained = reader.SafeGetDateTime(2, default(DateTime));
                ac.CredentialNameId = reader.SafeGetInt32(3, -1);
                collection.Add(ac);
            }

            return collection;
        }

        internal static string GetLongDescriptionByCredentialNameId(int cnId)
        {
            // COALESCE prefers the notes: with CredentialNotes NULL and a description present, the
            // description is returned.
            string SQLStatement = "SELECT COALESCE(cnl.CredentialNotes, cnl.CredentialNameDescription) AS 'Credential' " +
                                  "FROM CredentialNameLookUp cnl ";
            // cnId is an int, so only digits are appended; for 7 the clause becomes "WHERE
            // cnl.CredentialNameId = 7;".
            SQLStatement += " WHERE cnl.CredentialNameId = " + cnId + ";";
            object _data = Utility.ExecuteScalar(SQLStatement);
            // No matching row gives null and the method returns ""; a row with both columns NULL
            // yields DBNull, whose ToString is also "".
            if (_data != null)
                return _data.ToString();

            return "";
        }
    }
}
