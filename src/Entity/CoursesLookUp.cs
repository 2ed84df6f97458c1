/*
 * Loads one course row from the course lookup table, matched on the six-character course code that
 * transcript rows carry as the prefix of their CoursesId.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using log4net;
using System.Reflection;

namespace dravavio.Entity
{
    public class CoursesLookUp
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

		private int _coursesId;
        public int CoursesId
        {
            get { return _coursesId; }
            set { _coursesId = value; }
        }

		private string _course;
        public string Course
        {
            get { return _course; }
            set { _course = value; }
        }

		private string _coursesDescription;
        public string CoursesDescription
        {
            get { return _coursesDescription; }
            set { _coursesDescription = value; }
        }

		private string _cIP;
        public string CIP
        {
            get { return _cIP; }
            set { _cIP = value; }
        }

		private double _creditHours;
        public double CreditHours
        {
            get { return _creditHours; }
            set { _creditHours = value; }
        }

        /// <summary>
        /// Only the first six characters of course are used, the same prefix ApplicantTranscript
        /// matches on. A shorter value throws from Substring before the query runs, and opening the
        /// connection also happens outside the try. With no matching row, the result keeps its
        /// defaults: CoursesId 0, null strings and CreditHours 0.
        /// </summary>
        static internal CoursesLookUp GetCourseLookUpByCourseId(object course)
        {
            CoursesLookUp retVal = new CoursesLookUp();

            string sql = "SELECT CoursesId, Course, CoursesDescription, CIP, CreditHours FROM CoursesLookUp ";
            sql += " WHERE Course = @course";
            SqlCommand cmd = Utility.GetSqlCommand(sql);
            cmd.Parameters.AddWithValue("@course", course.ToString().Substring(0, 6));
            cmd.Connection.Open();
            try
            {
                SqlDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    retVal.CoursesId = reader.SafeGetInt32(0, -1);
                    retVal.Course = reader.SafeGetString(1, "", true);
                    retVal.CoursesDescription = reader.SafeGetString(2, "", true);
                    retVal.CIP = reader.SafeGetString(3, "", true);
                    retVal.CreditHours = reader.SafeGetDouble(4, 0.0);
                }
            }
            catch (Exception ex)
            {
                log.Error("CoursesLookUp SQL error " + ex);
            }
            Utility.CloseSqlCommand(cmd);

            return retVal;
        }
    }
}
