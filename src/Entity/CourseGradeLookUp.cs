/*
 * Reads the grade lookup table, either as a whole row fetched by grade id or as just the id for a
 * grade description. The by-id read gets its command from Utility and passes it back to
 * Utility.CloseSqlCommand afterwards, while the description lookup opens and disposes its own
 * connection.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using log4net;
using System.Reflection;

namespace dravavio.Entity
{
    public class CourseGradeLookUp
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

		private int _courseGradeId;
        public int CourseGradeId
        {
            get { return _courseGradeId; }
            set { _courseGradeId = value; }
        }

		private string _gradeDescription;
        public string GradeDescription
        {
            get { return _gradeDescription; }
            set { _gradeDescription = value; }
        }

		private double _gradePointValue;
        public double GradePointValue
        {
            get { return _gradePointValue; }
            set { _gradePointValue = value; }
        }

        /// <summary>
        /// The id is sent as a string parameter. The connection is opened before the try, so a
        /// failure there propagates to the caller. Only the first row is read. With no row, the
        /// returned object keeps its defaults: CourseGradeId 0, GradeDescription null and
        /// GradePointValue 0.
        /// </summary>
        static internal CourseGradeLookUp GetCourseGradeLookUpByGradeId(object gradeId)
        {
            CourseGradeLookUp retVal = new CourseGradeLookUp();

            string sql = "SELECT CourseGradeId, GradeDescription, GradePointValue FROM CourseGradeLookUp ";
            sql += " WHERE CourseGradeId = @gradeId";
            SqlCommand cmd = Utility.GetSqlCommand(sql);
            cmd.Parameters.AddWithValue("@gradeId", gradeId.ToString());
            cmd.Connection.Open();
            try
            {
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    retVal.CourseGradeId = reader.SafeGetInt32(0, -1);
                    retVal.GradeDescription = reader.SafeGetString(1, "", true);
                    retVal.GradePointValue = reader.SafeGetDouble(2, 0.0);
                }
            }
            catch (Exception ex)
            {
                log.Error("CourseGradeLookUp SQL error " + ex);
            }
            Utility.CloseSqlCommand(cmd);

            return retVal;
        }

        /// <summary>
        /// Return codes: -2 for a null description, 0 when no row matches, -1 when the query fails,
        /// otherwise the stored id. A stored id that does not parse also gives 0, because TryParse
        /// zeroes its out argument.
        /// </summary>
        static internal int GetGradeIdFromDesc(object description)
        {
            if (description == null) return -2;
            int retVal = -1;
            string sql = "SELECT CourseGradeId FROM CourseGradeLookUp WHERE GradeDescription = @description;";
            // check for Dupes exist
            try
            {
                object obj;
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@description", description.ToString());
                    conn.Open();
                    obj = cmd.ExecuteScalar();
                }
                if (obj != null)
                {
                    // no exception thrown, results exist
                    int.TryParse(obj.ToString(), out retVal);
                }
                else
                {
                    retVal = 0;
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            return retVal;
        }
    }
}
