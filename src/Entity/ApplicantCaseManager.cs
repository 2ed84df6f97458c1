/*
 * Stores one applicant's case-management record in the ApplicantCaseManager table, where
 * ApplicantId picks the row, and reconciles incoming records against stored ones. Save runs a
 * COUNT query on ApplicantId and then calls Update or Insert. Both write flags and numbers
 * straight into the SQL text, pass free-text fields as parameters, and stamp DateModified with
 * GETDATE(). GetApplicantCaseManagerByApplicantId reads rows through BuildCollection and returns
 * the first one, or a blank instance when no row matches.
 * ImportApplicantCaseManagerRecordFromArgos either inserts or updates only fields that may grow or
 * switch on, while Merge works in memory, folding stored values into an incoming record and
 * counting differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using log4net;

namespace dravavio.Entity
{ 
    /// <summary>
    /// One row of the table; BuildCollection reads columns by position, so the table's column order
    /// must stay CaseManagerId at 0 through DateModified at 16.
    /// </summary>
    public class ApplicantCaseManager
    {

        #region Private Members

        /// <summary>
        /// One logger shared by every instance and by the static helpers.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        private string _CaseManagerId;
        /// <summary>
        /// Works as the record key: Update, IsIdInDatabase and the reader query all look up the row
        /// by this value, not by CaseManagerId.
        /// </summary>
        private string _ApplicantId;
        private bool _ApprovedDisability;
        private string _AnotherGrantId;
        private string _EmploymentStatusId;
        /// <summary>
        /// Unlike the other ints, Merge counts any difference here and never treats 0 as "not
        /// supplied".
        /// </summary>
        private int _Incumbent;
        /// <summary>
        /// Kept as text; BuildCollection cuts it to at most five characters when reading.
        /// </summary>
        private string _PriorGPA;
        /// <summary>
        /// BuildCollection rounds this to one decimal place when reading.
        /// </summary>
        private double _TotalCreditHoursCompleted;
        private bool _TAAEligible;
        private bool _PellGrantRecd;
        private bool _PastDueBillsCalvevan;
        private bool _FirstGenStudent;
        private string _ApplicantRanking;
        private int _EducationReportingId;
        /// <summary>
        /// In Merge and in the import, 0 counts as "no value", so a stored nonzero value is never
        /// replaced by 0.
        /// </summary>
        private int _NSCCstudent;
        private bool _SAT;
        /// <summary>
        /// Filled only when reading; Insert and Update ignore it and use the server clock.
        /// </summary>
        private DateTime _DateModified;

        #endregion Private Members


        #region Public Members


        public string CaseManagerId
        {
            get { return _CaseManagerId; }
            set { _CaseManagerId = value; }
        }

        public string ApplicantId
        {
            get { return _ApplicantId; }
            set { _ApplicantId = value; }
        }

        public bool ApprovedDisability
        {
            get { return _ApprovedDisability; }
            set { _ApprovedDisability = value; }
        }

        public string AnotherGrantId
        {
            get { return _AnotherGrantId; }
            set { _AnotherGrantId = value; }
        }

        public string EmploymentStatusId
        {
            get { return _EmploymentStatusId; }
            set { _EmploymentStatusId = value; }
        }

        public int Incumbent
        {
            get { return _Incumbent; }
            set { _Incumbent = value; }
        }

        public string PriorGPA
        {
            get { return _PriorGPA; }
            set { _PriorGPA = value; }
        }

        public double TotalCreditHoursCompleted
        {
            get { return _TotalCreditHoursCompleted; }
            set { _TotalCreditHoursCompleted = value; }
        }

        public bool TAAEligible
        {
            get { return _TAAEligible; }
            set { _TAAEligible = value; }
        }

        public bool PellGrantRecd
        {
            get { return _PellGrantRecd; }
            set { _PellGrantRecd = value; }
        }

        public bool PastDueBillsCalvevan
        {
            get { return _PastDueBillsCalvevan; }
            set { _PastDueBillsCalvevan = value; }
        }

        public bool FirstGenStudent
        {
            get { return _FirstGenStudent; }
            set { _FirstGenStudent = value; }
        }

        public string ApplicantRanking
        {
            get { return _ApplicantRanking; }
            set { _ApplicantRanking = value; }
        }

        public int EducationReportingId
        {
            get { return _EducationReportingId; }
            set { _EducationReportingId = value; }
        }

        public int NSCCstudent
        {
            get { return _NSCCstudent; }
            set { _NSCCstudent = value; }
        }

        public bool SAT
        {
            get { return _SAT; }
            set { _SAT = value; }
        }

        public DateTime DateModified
        {
            get { return _DateModified; }
            set { _DateModified = value; }
        }


        #endregion Public Members

        /// <summary>
        /// Returns whatever Insert or Update returns; those two log their own SQL errors and return
        /// false, but an error in the existence check is not caught here and reaches the caller.
        /// </summary>
        public bool Save()
        {
            log.Debug("Entering Save ApplicantCaseManager");
            bool result = false;
            // Only a count of exactly 1 sends the record to Update; a count of 0, or of 2 or more,
            // sends it to Insert.
            bool idInDb = IsIdInDatabase();
            if (idInDb)
            {
                result = Update();
            }
            else
            {
                result = Insert();
            }
            return result;
        }

        /// <summary>
        /// Static form of Save for callers holding a reference; a null argument throws
        /// NullReferenceException at the call.
        /// </summary>
        public static bool Save(ApplicantCaseManager acm)
        {
            return acm.Save();
        }

        /// <summary>
        /// The free-text fields and the two ids are passed as parameters. Flags are written as
        /// literal 1 or 0, and DateModified comes from the database server clock, not from the
        /// property.
        /// </summary>
        private bool Insert()
        {
            log.Debug("Entering Insert ApplicantCaseManager");
            string sql = "INSERT INTO ApplicantCaseManager (CaseManagerId,ApplicantId,ApprovedDisability,AnotherGrantId,EmploymentStatusId,Incumbent";
            sql += ",PriorGPA,TotalCreditHoursCompleted,TAAEligible,PellGrantRecd,PastDueBillsCalvevan,FirstGenStudent,ApplicantRanking,EducationReportingId";
            sql += ",NSCCstudent,SAT,DateModified)";
            // Booleans become the literals 1 or 0, so the bit columns receive numbers rather than
            // parameter values.
            sql += "  VALUES(@CaseManagerId,@ApplicantId," + (this.ApprovedDisability ? "1" : "0") + ",@AnotherGrantId,@EmploymentStatusId,";
            sql += this.Incumbent + ",@PriorGPA,";
            // The invariant culture keeps a dot as the decimal separator, so 45.5 is written as
            // "45.5"; a comma from another culture would split it into two values and break the
            // column count.
            sql += this.TotalCreditHoursCompleted.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (TAAEligible ? "1" : "0");
            sql += "," + (PellGrantRecd ? "1" : "0") + "," + (PastDueBillsCalvevan ? "1" : "0") + "," + (FirstGenStudent ? "1" : "0") + ",@ApplicantRanking";
            sql += "," + this.EducationReportingId.ToString() + "," + NSCCstudent + "," + (SAT ? "1" : "0") + ",GETDATE())";
            try
            {
                // A null CaseManagerId, ApplicantId, PriorGPA or ApplicantRanking is stored as an
                // empty string, while a null or empty AnotherGrantId or EmploymentStatusId is
                // stored as SQL NULL.
                int numrows = ExecuteParameterizedNonQuery(sql,
                    new SqlParameter("@CaseManagerId", CaseManagerId ?? ""),
                    new SqlParameter("@ApplicantId", ApplicantId ?? ""),
                    new SqlParameter("@AnotherGrantId", (AnotherGrantId == null || AnotherGrantId == "") ? (object)DBNull.Value : AnotherGrantId),
                    new SqlParameter("@EmploymentStatusId", (EmploymentStatusId == null || EmploymentStatusId == "") ? (object)DBNull.Value : EmploymentStatusId),
                    new SqlParameter("@PriorGPA", PriorGPA ?? ""),
                    new SqlParameter("@ApplicantRanking", ApplicantRanking ?? ""));
                // Success means exactly one row written; any exception from the helper is logged
                // and turned into false.
                return (numrows == 1);
            }

            catch (Exception err)
            {
                log.Error("Error inserting ApplicantCaseManager " , err);
                return false;
            }
        }

        /// <summary>
        /// Overwrites every column except ApplicantId, which is only the WHERE key, with this
        /// object's values, and refreshes DateModified from the server clock.
        /// </summary>
        private bool Update()
        {
            log.Debug("Entering Update ApplicantCaseManager");
            string sql = "UPDATE [ApplicantCaseManager] SET CaseManagerId = @CaseManagerId,ApprovedDisability = " + (ApprovedDisability ? "1" : "0");
            sql += ",AnotherGrantId = @AnotherGrantId,EmploymentStatusId = @EmploymentStatusId,Incumbent = " + Incumbent;
            // The invariant culture here has the same purpose as in Insert: a dot decimal
            // separator, whatever the server culture is.
            sql += ",PriorGPA = @PriorGPA,TotalCreditHoursCompleted = " + TotalCreditHoursCompleted.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",TAAEligible = " + (TAAEligible ? "1" : "0");
            sql += ",PellGrantRecd = " + (PellGrantRecd ? "1" : "0") + ",PastDueBillsCalvevan = " + (PastDueBillsCalvevan ? "1" : "0");
            sql += ",FirstGenStudent = " + (FirstGenStudent ? "1" : "0") + ",ApplicantRanking = @ApplicantRanking,EducationReportingId = " + EducationReportingId.ToString();
            sql += ",NSCCstudent = " + NSCCstudent + ",SAT = " + (SAT ? "1" : "0") + ",DateModified = GETDATE() ";
            sql += " WHERE ApplicantId = @ApplicantId;";
            try
            {
                int numrows = ExecuteParameterizedNonQuery(sql,
                    new SqlParameter("@CaseManagerId", CaseManagerId ?? ""),
                    new SqlParameter("@AnotherGrantId", (AnotherGrantId == null || AnotherGrantId == "") ? (object)DBNull.Value : AnotherGrantId),
                    new SqlParameter("@EmploymentStatusId", (EmploymentStatusId == null || EmploymentStatusId == "") ? (object)DBNull.Value : EmploymentStatusId),
                    new SqlParameter("@PriorGPA", PriorGPA ?? ""),
                    new SqlParameter("@ApplicantRanking", ApplicantRanking ?? ""),
                    new SqlParameter("@ApplicantId", ApplicantId ?? ""));
                // False when no row matched, for example when the row was deleted after the
                // existence check, and also when more than one row shares the ApplicantId.
                return (numrows == 1);
            }
            catch (Exception err)
            {
                log.Error("Error updating ApplicantCaseManager " , err);
                return false;
            }
        }

        /// <summary>
        /// COUNT(*) always returns one value, so the scalar is never null here; the result is
        /// compared as text against "1".
        /// </summary>
        private bool IsIdInDatabase()
        {
            string sql = "SELECT COUNT(*) FROM ApplicantCaseManager WHERE ApplicantId = @ApplicantId;";
            object count = ExecuteParameterizedScalar(sql, new SqlParameter("@ApplicantId", ApplicantId ?? ""));
            return count.ToString().Equals("1");
        }

        /// <summary>
        /// Adds the parameters, opens the connection the command came with, runs the statement and
        /// returns the affected-row count; the finally block closes through Utility even when
        /// execution throws, and the exception still goes up to the caller.
        /// </summary>
        private static int ExecuteParameterizedNonQuery(string sql, params SqlParameter[] parameters)
        {
            SqlCommand sqlComm = Utility.GetSqlCommand(sql);
            try
            {
                sqlComm.Parameters.AddRange(parameters);
                sqlComm.Connection.Open();
                return sqlComm.ExecuteNonQuery();
            }
            finally
            {
                Utility.CloseSqlCommand(sqlComm);
            }
        }

        /// <summary>
        /// Same open, run and close pattern as the non-query helper, but returns the first column
        /// of the first row.
        /// </summary>
        private static object ExecuteParameterizedScalar(string sql, params SqlParameter[] parameters)
        {
            SqlCommand sqlComm = Utility.GetSqlCommand(sql);
            try
            {
                sqlComm.Parameters.AddRange(parameters);
                sqlComm.Connection.Open();
                return sqlComm.ExecuteScalar();
            }
            finally
            {
                Utility.CloseSqlCommand(sqlComm);
            }
        }

        /// <summary>
        /// Never returns null: when no row matches, the caller gets a new instance whose
        /// ApplicantId is unset, and the import method detects "not found" that way. Only the first
        /// row is used when several match, and query errors propagate.
        /// </summary>
        public  static ApplicantCaseManager GetApplicantCaseManagerByApplicantId(string appId)
        {
            ApplicantCaseManager acm = new ApplicantCaseManager();
            string sql = "SELECT * FROM ApplicantCaseManager WHERE ApplicantId = @ApplicantId;";
            SqlCommand sqlComm = Utility.GetSqlCommand(sql);
            sqlComm.Parameters.AddWithValue("@ApplicantId", appId ?? "");
            try
            {
                sqlComm.Connection.Open();
                SqlDataReader reader = sqlComm.ExecuteReader();
                List<ApplicantCaseManager> acmcoll = BuildCollection(reader);
                if ((acmcoll != null) && acmcoll.Count > 0)
                {
                    acm = acmcoll[0];
                }
            }
            finally
            {
                Utility.CloseSqlCommand(sqlComm);
            }
            return acm;
        }

        /// <summary>
        /// Used for bulk import: if no stored row exists the record is inserted whole; otherwise
        /// only a few fields are updated, and only in the directions the checks below allow.
        /// Returns false both on failure and when nothing needed changing.
        /// </summary>
        internal static bool ImportApplicantCaseManagerRecordFromArgos(ApplicantCaseManager newAcm)
        {
            ApplicantCaseManager existingAcm = GetApplicantCaseManagerByApplicantId(newAcm.ApplicantId);
            // A blank ApplicantId on the fetched record is the "not found" sign from the lookup
            // method.
            if (string.IsNullOrWhiteSpace(existingAcm.ApplicantId))
            {
                return newAcm.Insert();
            }
            else
            {
                int numChanges = 0;
                // Each accepted change appends "column = value, " with a trailing comma; the
                // DateModified clause added last takes the final comma, so the statement is only
                // completed when at least one change was found.
                string sql = "UPDATE ApplicantCaseManager SET ";
                List<SqlParameter> parameters = new List<SqlParameter>();
                // The stored GPA was cut to five characters on reading, so a longer incoming value
                // such as "3.4567" never equals the stored "3.456" and is always written.
                if 
                    (!existingAcm.PriorGPA.Equals(newAcm.PriorGPA))
                {
                    sql += " PriorGPA = @PriorGPA, ";
                    parameters.Add(new SqlParameter("@PriorGPA", newAcm.PriorGPA ?? ""));
                    numChanges++;
                }
                // Credit hours only grow: stored 30.0 and incoming 45.5 writes 45.5, while an
                // incoming 20.0 leaves the row alone. The value is formatted with one decimal
                // place.
                if (existingAcm.TotalCreditHoursCompleted < newAcm.TotalCreditHoursCompleted)
                {
                    sql += " TotalCreditHoursCompleted = " + newAcm.TotalCreditHoursCompleted.ToString("F1") + ", ";
                    numChanges++;
                }
                // These flags can only be switched on: the check passes only when the stored flag
                // is false and the incoming one is true, so a stored 1 is never cleared by an
                // import.
                if (!existingAcm.TAAEligible && existingAcm.TAAEligible != newAcm.TAAEligible)
                {
                    sql += " TAAEligible = " + ( newAcm.TAAEligible ? 1 : 0) + ", ";
                    numChanges++;
                }
                if (!existingAcm.PellGrantRecd && existingAcm.PellGrantRecd != newAcm.PellGrantRecd)
                {
                    sql += " PellGrantRecd = " + (newAcm.PellGrantRecd ? 1 : 0) + ", ";
                    numChanges++;
                }
                if (!existingAcm.FirstGenStudent && existingAcm.FirstGenStudent != newAcm.FirstGenStudent)
                {
                    sql += " FirstGenStudent = " + (newAcm.FirstGenStudent ? 1 : 0) + ", ";
                    numChanges++;
                }
                // NSCCstudent is written only when the stored value is 0 and the incoming value
                // differs, for example stored 0 and incoming 3 writes 3.
                if (existingAcm.NSCCstudent == 0 && existingAcm.NSCCstudent != newAcm.NSCCstudent)
                {
                    sql += " NSCCstudent = " + newAcm.NSCCstudent.ToString("F0") + ", ";
                    numChanges++;
                }

                // No accepted change means no statement is sent, and the method returns false as
                // if the update had failed.
                if (numChanges > 0)
                {
                    sql += "[DateModified] = GETDATE() WHERE ApplicantId = @ApplicantId;";
                    parameters.Add(new SqlParameter("@ApplicantId", newAcm.ApplicantId ?? ""));
                    int numrows = ExecuteParameterizedNonQuery(sql, parameters.ToArray());
                    // Unlike Insert and Update, this update has no try block here, so a SQL error
                    // reaches the caller.
                    return (numrows > 0);
                }
                else return false;
            }
        }

        /// <summary>
        /// Turns every row of the reader into a record by column position; an empty result gives an
        /// empty list, never null.
        /// </summary>
        private static List<ApplicantCaseManager> BuildCollection(SqlDataReader reader)
        {
            List<ApplicantCaseManager> acmlist = new List<ApplicantCaseManager>();

            while (reader.Read())
            {
                ApplicantCaseManager acm = new ApplicantCaseManager();

                acm.CaseManagerId = reader.SafeGetString(0);
                acm.ApplicantId = reader.SafeGetString(1);
                acm.ApprovedDisability = GetBoolFromReaderValue(reader.GetValue(2));
                acm.AnotherGrantId = reader.SafeGetString(3);
                acm.EmploymentStatusId = reader.SafeGetString(4);
                acm.Incumbent = reader.GetInt32(5);
                // Caps the GPA text at five characters, so "3.45678" becomes "3.456"; shorter
                // values are kept as they are.
                string sgpa = reader.SafeGetString(6);
                if (sgpa.Length > 5)
                {
                    sgpa = sgpa.Substring(0, 5);                }
                acm.PriorGPA = sgpa;
                string sdcr = reader.SafeGetString(7);
                double dcr;
                // Credit hours come back as text; if parsing fails, TryParse leaves dcr at 0.
                double.TryParse(sdcr, out dcr);
                // Rounds to one decimal with midpoint values going away from zero, so 45.25
                // becomes 45.3.
                dcr = Math.Round(dcr, 1, MidpointRounding.AwayFromZero);
                acm.TotalCreditHoursCompleted = dcr;
                acm.TAAEligible = GetBoolFromReaderValue(reader.GetValue(8));
                acm.PellGrantRecd = GetBoolFromReaderValue(reader.GetValue(9));
                acm.PastDueBillsCalvevan = GetBoolFromReaderValue(reader.GetValue(10));
                acm.FirstGenStudent =  GetBoolFromReaderValue(reader.GetValue(11));
                acm.ApplicantRanking = reader.SafeGetString(12);                
                acm.EducationReportingId = reader.SafeGetInt32(13);
                acm.NSCCstudent = reader.SafeGetInt32(14);
                acm.SAT = GetBoolFromReaderValue(reader.GetValue(15));
                acm.DateModified = reader.SafeGetDateTime(16);
                acmlist.Add(acm);
            }
            return acmlist;
        }

        /// <summary>
        /// Only a value whose text is exactly "1" counts as true; null, DBNull and any other value
        /// give false.
        /// </summary>
        private static bool GetBoolFromReaderValue(object rv)
        {
            if (rv == null)
            {
                return false;
            }
            else if (rv.ToString().Equals("1"))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Fills in and compares an incoming record against this stored one and changes newAcm in
        /// place. Returns -1 when newAcm is null or has another ApplicantId, -2 if an exception
        /// occurs, and otherwise the number of fields where the incoming data brings something new.
        /// </summary>
        internal int Merge(ApplicantCaseManager newAcm)
        {
            int changeCtr= 0;
            if (newAcm == null || newAcm.ApplicantId != this.ApplicantId)
            {
                return -1;
            }
            else
            {
                try
                {
                    // The string rule used below: a non-blank incoming value that differs counts
                    // as a change and is kept; a blank or equal one is replaced by the stored
                    // value, so blanks never erase stored data.
                    if (!string.IsNullOrWhiteSpace(newAcm.CaseManagerId) && !newAcm.CaseManagerId.Equals(this.CaseManagerId))
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.CaseManagerId = this.CaseManagerId;
                    }
                    // The flag rule used below: if either side is true the merged flag becomes
                    // true, and it counts only when the stored flag was false. Stored true with
                    // incoming false gives true with no count.
                    if ((newAcm.ApprovedDisability || this.ApprovedDisability) && newAcm.ApprovedDisability != this.ApprovedDisability)
                    {
                        newAcm.ApprovedDisability = true;
                        if (!this.ApprovedDisability)
                        {
                            changeCtr++;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(newAcm.AnotherGrantId) && !newAcm.AnotherGrantId.Equals(this.AnotherGrantId))
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.AnotherGrantId = this.AnotherGrantId;
                    }
                    if (!string.IsNullOrWhiteSpace(newAcm.EmploymentStatusId) && !newAcm.EmploymentStatusId.Equals(this.EmploymentStatusId))
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.EmploymentStatusId = this.EmploymentStatusId;
                    }
                    // Incumbent and PastDueBillsCalvevan keep the incoming value whatever it is,
                    // and any difference counts.
                    if (newAcm.Incumbent != this.Incumbent)
                    {
                        changeCtr++;
                    }
                    if (!string.IsNullOrWhiteSpace(newAcm.PriorGPA) && !newAcm.PriorGPA.Equals(this.PriorGPA))
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.PriorGPA = this.PriorGPA;
                    }
                    // An incoming 0.0 means "not supplied" and takes the stored credit hours; any
                    // other differing value, larger or smaller, is kept and counted.
                    if (newAcm.TotalCreditHoursCompleted != 0.0 && newAcm.TotalCreditHoursCompleted != this.TotalCreditHoursCompleted)
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.TotalCreditHoursCompleted = this.TotalCreditHoursCompleted;
                    }
                    if ((newAcm.TAAEligible || this.TAAEligible) && newAcm.TAAEligible != this.TAAEligible)
                    {
                        newAcm.TAAEligible = true;
                        if (!this.TAAEligible)
                        {
                            changeCtr++;
                        }
                    }
                    if ((newAcm.PellGrantRecd || this.PellGrantRecd) && newAcm.PellGrantRecd != this.PellGrantRecd)
                    {
                        newAcm.PellGrantRecd = true;
                        if (!this.PellGrantRecd)
                        {
                            changeCtr++;
                        }
                    }
                    if ((newAcm.PastDueBillsCalvevan != this.PastDueBillsCalvevan))
                    {
                        changeCtr++;
                    }
                    if ((newAcm.FirstGenStudent || this.FirstGenStudent) && newAcm.FirstGenStudent != this.FirstGenStudent)
                    {
                        newAcm.FirstGenStudent = true;
                        if (!this.FirstGenStudent)
                        {
                            changeCtr++;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(newAcm.ApplicantRanking) && !newAcm.ApplicantRanking.Equals(this.ApplicantRanking))
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.ApplicantRanking = this.ApplicantRanking;
                    }
                    // The ints use 0 as "not supplied": an incoming 0 takes the stored id, and a
                    // nonzero different value is kept and counted.
                    if (newAcm.EducationReportingId != 0 && newAcm.EducationReportingId != this.EducationReportingId)
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.EducationReportingId = this.EducationReportingId;
                    }
                    if (newAcm.NSCCstudent != 0 && newAcm.NSCCstudent != this.NSCCstudent)
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.NSCCstudent = this.NSCCstudent;
                    }
                    if (!string.IsNullOrWhiteSpace(newAcm.CaseManagerId) && !newAcm.CaseManagerId.Equals(this.CaseManagerId))
                    {
                        changeCtr++;
                    }
                    else
                    {
                        newAcm.CaseManagerId = this.CaseManagerId;
                    }
                    // SAT always ends up with the stored value, and a difference is not counted.
                    if (newAcm.SAT != this.SAT)
                    {
                        newAcm.SAT = this.SAT;
                    }
                }

                catch (Exception e)
                {
                    log.Error("Merge error", e);
                    return -2;
                }
                return changeCtr;
            }

        }

        /// <summary>
        /// Compares every field except DateModified, so a record that was only re-saved still
        /// compares equal. String fields that are null on both records compare equal.
        /// </summary>
        public override bool Equals(object o)
        {
            // The type test also accepts instances of derived types.
            if (o == null || !(o is ApplicantCaseManager))
            {
                return false;
            }
            else
            {
                ApplicantCaseManager acm = (ApplicantCaseManager)o;
                if (!string.Equals(acm.CaseManagerId, CaseManagerId))
                {
                    return false;
                }
                else if (!string.Equals(acm.ApplicantId, ApplicantId))
                {
                    return false;
                }
                else if (acm.ApprovedDisability != ApprovedDisability)
                {
                    return false;
                }
                else if (!string.Equals(acm.AnotherGrantId, AnotherGrantId))
                {
                    return false;
                }
                else if (!string.Equals(acm.EmploymentStatusId, EmploymentStatusId))
                {
                    return false;
                }
                else if (acm.Incumbent != Incumbent)
                {
                    return false;
                }
                else if (!string.Equals(acm.PriorGPA, PriorGPA))
                {
                    return false;
                }
                else if (acm.TotalCreditHoursCompleted != TotalCreditHoursCompleted)
                {
                    return false;
                }
                else if (acm.TAAEligible != TAAEligible)
                {
                    return false;
                }
                else if (acm.PellGrantRecd != PellGrantRecd)
                {
                    return false;
                }
                else if (acm.PastDueBillsCalvevan != PastDueBillsCalvevan)
                {
                    return false;
                }
                else if (acm.FirstGenStudent != FirstGenStudent)
                {
                    return false;
                }
                else if (!string.Equals(acm.ApplicantRanking, ApplicantRanking))
                {
                    return false;
                }
                else if (acm.EducationReportingId != EducationReportingId)
                {
                    return false;
                }
                else if (acm.NSCCstudent != NSCCstudent)
                {
                    return false;
                }
                else if (acm.SAT != SAT)
                {
                    return false;
                }
                else
                {                    
                    return true;
                }
            }
        }

        public override int GetHashCode()
        {
            // Equal records share an ApplicantId, so they share this hash code.
            return (ApplicantId ?? "").GetHashCode();
        }
    }
}
