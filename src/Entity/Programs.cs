/*
 * Persists program records and answers whether a program is flagged as isTaaccct, building SQL as
 * strings with every text value passed through Escape. Programs are identified by
 * CalvevanProgramName. Save uses that name to find an existing ProgramId, then updates or inserts.
 * Update re-reads the stored row and writes only the columns that changed. Return codes match the
 * course-of-study class: -1 for failure and -2 for an unchanged row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Configuration;
using log4net;

namespace dravavio.Entity
{
    public class Programs
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();
        private int programId;
        private string programName;
        private string calvevanProgramName;
        private int isTaaccct;

        public int ProgramId
        {
            get { return programId; }
            set { programId = value; }
        }

        public string ProgramName
        {
            get { return programName; }
            set { programName = value; }
        }

        public string CalvevanProgramName
        {
            get { return calvevanProgramName; }
            set { calvevanProgramName = value; }
        }

        public int IsTaaccct
        {
            get { return isTaaccct; }
            set { isTaaccct = value; }
        }

        public int Save()
        {
            return Save(this);
        }

        /// <summary>
        /// Save changes to the database
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static int Save(Programs p)
        {
            log.Debug("Entering Save Programs");
            int recordCount = -1;
            // Without an id, the program is looked up by CalvevanProgramName. An unknown name
            // yields a blank object with id 0, so the record is inserted.
            if (p.ProgramId < 1)
            {
                p.ProgramId = GetProgramsFromCalvevanProgramName(p.CalvevanProgramName).ProgramId;
            }

            if (p.ProgramId > 0)
            {
                recordCount = p.Update();
            }
            else
            {
                recordCount = p.Insert();
            }
            return recordCount;
        }

        /// <summary>
        /// Update Programs
        /// </summary>
        /// <returns>Number of records updated. -1 indicates error.</returns>
        private int Update()
        {
            log.Debug("Entering Update Program");
            // The stored row is re-read by CalvevanProgramName to compare against, not by
            // ProgramId.
            Programs p = GetProgramsFromCalvevanProgramName(CalvevanProgramName);
            int rows = -1;
            int modCount = 0;
            string sql = @"UPDATE Programs SET ";
            // ProgramName must be non-null, because Equals is called on it.
            if (!ProgramName.Equals(p.ProgramName))
            {
                sql += @"ProgramName = '" + Escape(ProgramName) + "', ";
                modCount++;
            }
            if (IsTaaccct != p.IsTaaccct)
            {
                sql += @"isTaaccct = '" + IsTaaccct + @"', ";
                modCount++;
            }
            if (modCount > 0)
            {
                // This trims the final ", " from the SET list. For example, "SET ProgramName =
                // 'X', isTaaccct = '1', " ends at "'1'" before the WHERE clause is appended.
                sql = sql.Substring(0, sql.Length - 2);
                sql += @" WHERE ProgramID = '" + ProgramId + @"';";
                rows = Utility.ExecuteNonQuery(sql);
                log.Debug("Program record updated");
            }
            else
            {
                log.Debug("Programs record exists");
                // -2 means the stored program already has the same name and flag, so no statement
                // was run.
                rows = -2;
            }
            return rows;
        }

        /// <summary>
        /// Insert new Programs
        /// </summary>
        /// <returns>Number of records added to the database</returns>
        private int Insert()
        {
            log.Debug("Entering Insert Programs");
            String sql = "Query never got built";
            try
            {
                sql = @"INSERT Programs (ProgramName, calvevanProgramName, isTaaccct) ";
                sql += @" VALUES ('" + Escape(ProgramName) + @"', '" + Escape(CalvevanProgramName) + @"', '" + IsTaaccct + "')";
                return Utility.ExecuteNonQuery(sql);
            }
            catch (Exception e)
            {
                log.Error("Error inserting Programs ", e);
                log.Error(sql);
                return -1;
            }
        }

        /// <summary>
        /// Returns the first row with that name. On no match or a SQL error it returns a new object
        /// whose ProgramId is 0.
        /// </summary>
        private static Programs GetProgramsFromCalvevanProgramName(String name)
        {
            log.Debug("Entering GetProgramsFromCalvevanProgramName(" + name + ")");
            string selectStatement = @"SELECT programId, ProgramName, calvevanProgramName, isTaaccct FROM Programs WHERE calvevanProgramName = '" + Escape(name) + "'";
            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(selectStatement, conn);
            SqlDataReader reader = null;

            Programs p = new Programs();

            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    List<Programs> pList = BuildCollection(reader);
                    if (pList != null && pList.Count > 0)
                    {
                        p = pList[0];
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("SQL error ", e);
                log.Error("Query= " + selectStatement);
            }

            // The connection is closed after the catch block, so both the success and the error
            // path release it.
            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }
            return p;
        }

        /// <summary>
        /// The column positions match the SELECT in GetProgramsFromCalvevanProgramName.
        /// </summary>
        private static List<Programs> BuildCollection(SqlDataReader reader)
        {
            List<Programs> pList = new List<Programs>();

            while (reader.Read())
            {
                Programs p = new Programs();

                p.ProgramId = reader.SafeGetInt32(0);
                p.ProgramName = reader.SafeGetString(1, "", true);
                p.CalvevanProgramName = reader.SafeGetString(2, "", true);
                p.IsTaaccct = reader.SafeGetInt32(3);
                pList.Add(p);
            }
            return pList;
        }

        /// <summary>
        /// Doubles single quotes for use inside quoted SQL literals. A null value stays null.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reports whether the named program's isTaaccct flag equals YesNo.yes.
        /// </summary>
        internal static bool IsInTaaccct(string calvevanProgramName)
        {
            log.Debug("Entering IsInTaaccct(" + calvevanProgramName + ")");
            bool result = false;
            string selectStatement = @"SELECT isTaaccct FROM Programs WHERE calvevanProgramName = '" + Escape(calvevanProgramName) + "'";

            try
            {
                object obj = Utility.ExecuteScalar(selectStatement);
                // A missing program, a value that cannot be parsed as an integer, any other
                // number, or a query exception all leave the result false.
                if (obj != null)
                {
                    Int32 tInt;
                    if (Int32.TryParse(obj.ToString(), out tInt))
                    {
                        if (tInt == (int)dravavioEnumerations.YesNo.yes)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("SQL Error ", e);
                log.Error("Query= " + selectStatement);
            }
            return result;
        }
    }
}
