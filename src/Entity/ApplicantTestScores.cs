/*
 * Stores and loads rows of eight integer score columns per applicant and term in the
 * ApplicantTestScores table. Reads pass -1 as the second argument of SafeGetInt32 for each integer
 * column, and writes send any negative score as SQL null. Save picks UPDATE or INSERT by looking
 * up the stored row id for the same applicant and term. ImportApplicantTestScoresRecord compares
 * an incoming record with all of the applicant's stored rows. It then skips an exact duplicate,
 * moves an identical score set to a lower term, or inserts a new row.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;
using log4net;

namespace dravavio.Entity
{
    public class ApplicantTestScores
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used by the two list readers, which open their own SqlConnection instead of going
        /// through Utility.
        /// </summary>
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        /// <summary>
        /// Row key from the table; 0 on a new object, which makes Save insert.
        /// </summary>
        public int ApplicantTestScoresId { get; set; }
        public string ApplicantId { get; set; }
        public string TermId { get; set; }
        /// <summary>
        /// These eight scores are compared by CountScoreDifferences; Insert and Update write any
        /// negative value as null.
        /// </summary>
        public int Com_P_Alg { get; set; }
        public int Com_Alg { get; set; }
        public int Com_C_Alg { get; set; }
        public int Com_Trig { get; set; }
        public int Com_Read { get; set; }
        public int Com_Write { get; set; }
        public int Com_CIS { get; set; }
        public int Com_OAS { get; set; }
        /// <summary>
        /// Never sent to the database: each write sets the column with GETDATE() instead.
        /// </summary>
        public DateTime DateModified { get; set; }

        public void Save()
        {
            Save(this);
        }

        /// <summary>
        /// Updates only when the record carries a nonzero id equal to the id stored for its
        /// applicant and term. An id of 12 with the lookup also returning 12 updates row 12; an id
        /// of 0, or a different or missing stored id, leads to an insert.
        /// </summary>
        public static void Save(ApplicantTestScores ats)
        {
            int dbTestScoreId = GetApplicantTestScoresIdByApplicantId(ats.ApplicantId, ats.TermId);
            if (ats.ApplicantTestScoresId != 0 && ats.ApplicantTestScoresId == dbTestScoreId)
                ats.Update();
            else
                ats.Insert();
        }

        /// <summary>
        /// Builds the statement as text. String fields are quoted after SqlEscape, scores go
        /// through ConvertIsDbNull, and DateModified comes from GETDATE(). The row id is not in the
        /// column list, and this object's ApplicantTestScoresId is not set from the new row.
        /// </summary>
        private int Insert()
        {
            string qryString = "INSERT INTO ApplicantTestScores (applicantId, TermId, Com_P_Alg, Com_Alg, Com_C_Alg, Com_Trig, ";
            qryString += "Com_Read, Com_Write, Com_CIS, Com_OAS, DateModified) ";
            qryString += " VALUES ('" + SqlEscape(this.ApplicantId) + "','" + SqlEscape(this.TermId) + "'," + ConvertIsDbNull(Com_P_Alg) + "," + ConvertIsDbNull(Com_Alg) + "," + ConvertIsDbNull(Com_C_Alg) + ",";
            qryString += ConvertIsDbNull(this.Com_Trig) + "," + ConvertIsDbNull(this.Com_Read) + "," + ConvertIsDbNull(this.Com_Write) + "," + ConvertIsDbNull(this.Com_CIS) + ",";
            qryString += ConvertIsDbNull(this.Com_OAS) + ",GETDATE());";
            return Utility.ExecuteNonQuery(qryString);
        }

        /// <summary>
        /// Rewrites every column of the row chosen by ApplicantTestScoresId, ApplicantId and TermId
        /// included.
        /// </summary>
        private int Update()
        {
            string qryString = "UPDATE ApplicantTestScores SET ApplicantId = '" + SqlEscape(this.ApplicantId) + "'";
            qryString += ",TermId = '" + SqlEscape(TermId) + "'";
            qryString += ",Com_P_Alg = " + ConvertIsDbNull(this.Com_P_Alg);
            qryString += ",Com_Alg = " + ConvertIsDbNull(this.Com_Alg);
            qryString += ",Com_C_Alg = " + ConvertIsDbNull(this.Com_C_Alg);
            qryString += ",Com_Trig = " + ConvertIsDbNull(this.Com_Trig);
            qryString += ",Com_Read = " + ConvertIsDbNull(this.Com_Read);
            qryString += ",Com_Write = " + ConvertIsDbNull(this.Com_Write);
            qryString += ",Com_CIS = " + ConvertIsDbNull(this.Com_CIS);
            qryString += ",Com_OAS = " + ConvertIsDbNull(this.Com_OAS);
            qryString += ",[DateModified] = GETDATE()";
            qryString += " WHERE ApplicantTestScoresId = " + this.ApplicantTestScoresId + ";";
            return Utility.ExecuteNonQuery(qryString);
        }

        /// <summary>
        /// Changes only the term and modification time of the row with this ApplicantTestScoresId;
        /// the import uses it to move a matching score set to another term.
        /// </summary>
        private int UpdateTermId()
        {
            string qryString = "UPDATE ApplicantTestScores SET TermId = '" + SqlEscape(TermId) + "',[DateModified] = GETDATE()";
            qryString += " WHERE ApplicantTestScoresId = " + this.ApplicantTestScoresId + ";";
            return Utility.ExecuteNonQuery(qryString);
        }

        /// <summary>
        /// Returns the stored id for this applicant and term. It returns -1 when reading the scalar
        /// throws, as ToString does on a null result, and 0 when the text does not parse, because
        /// int.TryParse sets its out value to 0 on failure.
        /// </summary>
        private static int GetApplicantTestScoresIdByApplicantId(string appId, string termId)
        {
            int dbTestScoreId = -1;
            string qryString = "SELECT applicantTestScoresId FROM applicantTestScores WHERE ApplicantId = '" + SqlEscape(appId) + "' AND TermId = '" + SqlEscape(termId) + "';";

            var returnValue = Utility.ExecuteScalar(qryString);
            try
            {
                int.TryParse(returnValue.ToString(), out dbTestScoreId);
            }
            catch (Exception ex)
            {
                log.Error("GetApplicantTestScoresIdByApplicantId ", ex);
            }

            return dbTestScoreId;
        }

        /// <summary>
        /// Returns every row. The list is empty when the table is empty or the query fails, and the
        /// failure is logged.
        /// </summary>
        public static List<ApplicantTestScores> GetApplicantTestScores()
        {
            List<ApplicantTestScores> apps = new List<ApplicantTestScores>();
            string queryString = "SELECT *"
                                 + " FROM ApplicantTestScores;";
            SqlConnection connection = new SqlConnection(connectionString);
            SqlCommand command = new SqlCommand(queryString, connection);
            SqlDataReader reader = null;

            try
            {
                connection.Open();
                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    apps = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            // Reached after both success and a caught error, so the connection is closed either
            // way; the state is checked by its name text.
            if (connection.State.ToString() == "Open")
            {
                connection.Close();
            }

            return apps;
        }

        /// <summary>
        /// Same as GetApplicantTestScores, limited to one applicant across all terms; a null id is
        /// sent as DBNull and matches no rows.
        /// </summary>
        public static List<ApplicantTestScores> GetApplicantTestScoresByApplicantId(string ApplicantId)
        {
            List<ApplicantTestScores> apps = new List<ApplicantTestScores>();
            string queryString = "SELECT *"
                                 + " FROM ApplicantTestScores WHERE ApplicantId = @ApplicantId;";
            SqlConnection connection = new SqlConnection(connectionString);
            SqlCommand command = new SqlCommand(queryString, connection);
            command.Parameters.AddWithValue("@ApplicantId", (object)ApplicantId ?? DBNull.Value);
            SqlDataReader reader = null;

            try
            {
                connection.Open();
                reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    apps = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            if (connection.State.ToString() == "Open")
            {
                connection.Close();
            }

            return apps;
        }

        /// <summary>
        /// Maps columns by position, so it depends on SELECT * returning id, applicant, term, the
        /// eight scores and DateModified in that order.
        /// </summary>
        private static List<ApplicantTestScores> BuildCollection(SqlDataReader reader)
        {
            List<ApplicantTestScores> apps = new List<ApplicantTestScores>();

            while (reader.Read())
            {
                ApplicantTestScores app = new ApplicantTestScores();

                app.ApplicantTestScoresId = reader.SafeGetInt32(0, -1);
                app.ApplicantId = reader.SafeGetString(1);
                app.TermId = reader.SafeGetString(2);
                app.Com_P_Alg = reader.SafeGetInt32(3, -1);
                app.Com_Alg = reader.SafeGetInt32(4, -1);
                app.Com_C_Alg = reader.SafeGetInt32(5, -1);
                app.Com_Trig = reader.SafeGetInt32(6, -1);
                app.Com_Read = reader.SafeGetInt32(7, -1);
                app.Com_Write = reader.SafeGetInt32(8, -1);
                app.Com_CIS = reader.SafeGetInt32(9, -1);
                app.Com_OAS = reader.SafeGetInt32(10, -1);
                app.DateModified = reader.SafeGetDateTime(11, default(DateTime));

                apps.Add(app);
            }

            return apps;
        }

 
        /// <summary>
        /// Counts the differing scores: 0 means all eight match, 3 means three differ.
        /// </summary>
        public int CountScoreDifferences(ApplicantTestScores ats)
        {
            int count = 0;
            count += (this.Com_P_Alg == ats.Com_P_Alg ? 0 : 1);
            count += (this.Com_Alg == ats.Com_Alg ? 0 : 1);
            count += (this.Com_C_Alg == ats.Com_C_Alg ? 0 : 1);
            count += (this.Com_Trig == ats.Com_Trig ? 0 : 1);
            count += (this.Com_Read == ats.Com_Read ? 0 : 1);
            count += (this.Com_Write == ats.Com_Write ? 0 : 1);
            count += (this.Com_CIS == ats.Com_CIS ? 0 : 1);
            count += (this.Com_OAS == ats.Com_OAS ? 0 : 1);
            return count;
        }

        public static bool ImportApplicantTestScoresRecord(ApplicantTestScores ats)
        {
            // A record without an applicant or term, or with no score above 0, returns false
            // before any query runs.
            if (string.IsNullOrWhiteSpace(ats.ApplicantId) || string.IsNullOrWhiteSpace(ats.TermId))
                return false;
            if (ats.Com_P_Alg <= 0 && ats.Com_Alg <= 0 && ats.Com_C_Alg <= 0 && ats.Com_Trig <= 0 && ats.Com_Read <= 0 && ats.Com_Write <= 0
                && ats.Com_CIS <= 0 && ats.Com_OAS <= 0)
                return false;

            List<ApplicantTestScores> dbAts = GetApplicantTestScoresByApplicantId(ats.ApplicantId);

            string dbTermId = "";
            int dbTestScoreId = 0;
            // Takes the first stored row whose eight scores all equal the incoming ones, whatever
            // its term.
            foreach (ApplicantTestScores score in dbAts)
            {
                if (ats.CountScoreDifferences(score) == 0)
                {
                    dbTermId = score.TermId;
                    dbTestScoreId = score.ApplicantTestScoresId;
                    break;
                }
            }

            // With no usable match, the record is inserted as new and the method returns true.
            if (dbTestScoreId > 0 && !string.IsNullOrWhiteSpace(dbTermId))
            {
                if (!ats.TermId.Equals(dbTermId))
                {
                    int iDbTermId;
                    if (int.TryParse(dbTermId, out iDbTermId))
                    {
                        int iTermId;
                        if (int.TryParse(ats.TermId, out iTermId))
                        {
                            // Both terms must parse as integers, and the row moves only to a
                            // numerically lower term. Stored term 5 with incoming 3 updates the
                            // row to 3; incoming 7, or a non-numeric term, falls through to false.
                            if (iTermId < iDbTermId)
                            {
                                ats.ApplicantTestScoresId = dbTestScoreId;
                                ats.UpdateTermId();
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // Same scores and same term means the record is already stored, so nothing is
                    // written.
                    return false;
                }
            }
            else
            {
                ats.Insert();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders a score as SQL text: 0 and above as the number, anything negative as the literal
        /// null. So 42 becomes "42" and -1 becomes "null".
        /// </summary>
        private string ConvertIsDbNull(int num)
        {
            string retVal = "null";
            if (num >= 0)
            {
                retVal = num.ToString();
            }
            return retVal;
        }

        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted literal; null is
            // passed through.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
