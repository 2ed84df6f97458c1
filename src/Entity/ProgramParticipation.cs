/*
 * Reads and writes one applicant's program-participation record, which holds an exit reason and an
 * optional exit date, and looks up exit-reason descriptions. Save first looks up an existing row
 * by ApplicantId, then updates that row or inserts a new one. Both read methods fall back to
 * default values when no row matches. Every command is obtained from and closed through Utility.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using System.Reflection;
using log4net;


namespace dravavio.Entity
{
    public class ProgramParticipation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        #region Members

        private int _AppStatusId;

        private string _ApplicantId;

        private int _ExitReasonId;

        private DateTime _ExitDate;        

        #endregion

        #region Properties
        public int AppStatusId
        {
            get { return _AppStatusId; }
            set { _AppStatusId = value; }
        }
        public string ApplicantId
        {
            get { return _ApplicantId; }
            set { _ApplicantId = value; }
        }
        public int ExitReasonId
        {
            get { return _ExitReasonId; }
            set { _ExitReasonId = value; }
        }
        public DateTime ExitDate
        {
            get { return _ExitDate; }
            set { _ExitDate = value; }
        }



        #endregion


        #region Methods

        /// <summary>
        /// Returns the AppStatusId found before writing, not a key created by an insert.
        /// </summary>
        public int Save()
        {
            return Save(this);
        }

        private static int Save(ProgramParticipation pP)
        {
            log.Debug("Entering Save ProgramParticipation");
            string SQL = "";
            // 0 means no matching row and -1 means the lookup failed; both lead to the insert
            // branch below.
            int id = pP.FindIdInDatabase();
            string DateString;
            // A default DateTime has zero ticks and is treated as "no exit date", so it is stored
            // as SQL null instead of year 1.
            if (pP.ExitDate.Ticks > 0)
            {
                DateString = "'" + pP.ExitDate.ToString("yyyy-MM-dd") + "'";
            }
            else
            {
                DateString = "null";
            }
            if (id > 0)
            {
                log.Debug("Entering Update ProgramParticipation");
                try
                {
                    SQL += "UPDATE ProgramParticipation SET ApplicantId = @ApplicantId, ExitReasonId = " + pP.ExitReasonId + ", ExitDate = " + DateString;
                    // Targets the row found by FindIdInDatabase, so at most that one AppStatusId
                    // is changed.
                    SQL += " WHERE AppStatusId = '" + id + "';";
                    ExecuteNonQueryWithApplicantId(SQL, pP.ApplicantId);
                }
                catch (Exception ex)
                {
                    log.Error("Error updating ProgramParticipation ", ex);
                }
            }
            else
            {
                log.Debug("Entering Insert ProgramParticipation");
                try
                {
                    SQL += "INSERT INTO ProgramParticipation (ApplicantId, ExitReasonId, ExitDate) VALUES (@ApplicantId, " + pP.ExitReasonId + ", " + DateString + ");";
                    ExecuteNonQueryWithApplicantId(SQL, pP.ApplicantId);
                }
                catch (Exception ex)
                {
                    log.Error("Error inserting ProgramParticipation ", ex);
                }
            }
            return id;
        }

        /// <summary>
        /// The command is closed in the finally block even when execution throws. The exception
        /// still reaches Save's catch. A null applicant id is sent as an empty string.
        /// </summary>
        private static void ExecuteNonQueryWithApplicantId(string sql, string applicantId)
        {
            SqlCommand command = Utility.GetSqlCommand(sql);
            command.Parameters.AddWithValue("@ApplicantId", applicantId ?? "");
            try
            {
                command.Connection.Open();
                command.ExecuteNonQuery();
            }
            finally
            {
                Utility.CloseSqlCommand(command);
            }
        }

        private int FindIdInDatabase()
        {
            int Id;
            string SQL =
            "SELECT AppStatusId FROM ProgramParticipation WHERE ApplicantId = @ApplicantId;";
            SqlCommand FindIdCommand = Utility.GetSqlCommand(SQL);
            FindIdCommand.Parameters.AddWithValue("@ApplicantId", ApplicantId ?? "");
            try
            {
                FindIdCommand.Connection.Open();
                // ExecuteScalar gives only the first column of the first row, so if an applicant
                // has several rows, one of them is picked.
                object Value = FindIdCommand.ExecuteScalar();
                // With no row, the value becomes "" and TryParse fails, leaving Id at 0. A DBNull
                // value also converts to "" and gives 0.
                Value = Value == null ? "" : Value;
                Int32.TryParse(Value.ToString(), out Id);
            }
            catch (Exception ex)
            {
                log.Error("ID not found", ex);
                Id = -1;
            }
            Utility.CloseSqlCommand(FindIdCommand);
            return Id;
        }

        internal static ProgramParticipation GetProgramParticipationByAppId(string ApplicantId)
        {
            // Uses the current moment as the cutoff, so only exits dated before today are
            // considered.
            return GetProgramParticipationByApplicantId(ApplicantId, DateTime.Now);
        }

        internal static ProgramParticipation GetProgramParticipationByApplicantId(string appId, DateTime endDate)
        {
            ProgramParticipation pp = new ProgramParticipation();

            var SQLString = "SELECT AppStatusId, ApplicantId, ExitReasonId, ExitDate FROM ProgramParticipation ";
            // The comparison is strict and on the date only. Rows whose ExitDate is NULL never
            // satisfy it, so records without an exit date are never returned here.
            SQLString += " WHERE ApplicantId = @ApplicantId AND ExitDate < '" + endDate.ToString("yyyy-MM-dd") + "'";
            // Newest exit first; only that first row is read below.
            SQLString += " ORDER BY ExitDate DESC";

            SqlCommand GetPPCommand = Utility.GetSqlCommand(SQLString);
            GetPPCommand.Parameters.AddWithValue("@ApplicantId", appId.ToString());
            // The connection is opened outside the try, so a failure to open goes to the caller
            // unlogged.
            GetPPCommand.Connection.Open();
            try
            {
                SqlDataReader reader = GetPPCommand.ExecuteReader();
                // With no matching row, the returned object keeps its defaults: ids 0, null
                // ApplicantId and a zero-tick ExitDate. With a row, the -1 and empty defaults
                // passed below are used for columns that hold NULL.
                if (reader.Read())
                {
                    pp.AppStatusId = reader.SafeGetInt32(0, -1);
                    pp.ApplicantId = reader.SafeGetString(1, "", true);
                    pp.ExitReasonId = reader.SafeGetInt32(2, -1);
                    pp.ExitDate = reader.SafeGetDateTime(3, new DateTime());
                }
            }
            catch (Exception ex)
            {
                log.Error("ProgramParticipation SQL error " + ex);
            }
            Utility.CloseSqlCommand(GetPPCommand);
            return pp;
        }


        internal static String GetExitReasonByExitReasonId(int id)
        {
            String exitReasonDescription = "";

            // The id is an int, so the text built here is always a number.
            var SQL = "SELECT ExitReasonDescription FROM ExitReasonLookUp WHERE ExitReasonId = "+ id + ";";
            
            object Value = Utility.ExecuteScalar(SQL);
            // An unknown id yields an empty description rather than null.
            if (Value != null)
            {
                exitReasonDescription = Value.ToString();
            }
            return exitReasonDescription;
        }

        #endregion
    }
}
