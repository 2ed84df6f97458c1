using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace dravavio.Entity
{
    /// <summary>
    /// One demographic row for each applicant, keyed by ApplicantID. It holds race, gender, county
    /// and language lookup ids.
    /// </summary>
    public class VSI
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        //  ApplicantID - varchar(20)
        private string _ApplicantID;
        public string ApplicantID { get { return _ApplicantID; } set {  _ApplicantID = value; } }

        //  RaceCodeId - int
        private int _RaceCodeId;
        public int RaceCodeId { get { return _RaceCodeId; } set { _RaceCodeId = value;} }

        //  GenderId - int
        private int _GenderId;
        public int GenderId { get { return _GenderId; } set { _GenderId = value; } }

        //  CountyId - int
        private int _CountyId;
        public int CountyId { get  { return _CountyId; } set { _CountyId = value;} }
        
        //  LanguageId - int
        private int _LanguageId;
        public int LanguageId { get { return _LanguageId; } set { _LanguageId = value; } }

        //  DateModified - datetime
        private DateTime _DateModified;
        public DateTime DateModified { get  { return _DateModified; } set { _DateModified = value;} }


        /// <summary>
        /// Instance shortcut that returns the same codes as the static Save.
        /// </summary>
        public int Save()
        {
            return VSI.Save(this);
        }

        /// <summary>
        /// Generic method to save (update) an VSI, based on the Id value
        /// </summary>
        /// <param name="v"></param>
        /// <returns>Number of records affected</returns>
        public static int Save(VSI v)
        {
            log.Debug("Entering Save VSI");

            int numRowsAffected = -1;

            // A null or blank ApplicantID returns -1 without touching the database.
            if (!string.IsNullOrWhiteSpace(v.ApplicantID))
            {
                // An existing row is updated, otherwise a new row is inserted. The check and the
                // write are two separate round trips.
                if (v.IsIdInDatabase())
                {
                    numRowsAffected = v.Update();
                }
                else
                {
                    numRowsAffected = v.Insert();
                }
            }

            return numRowsAffected;
        }

        /// <summary>
        /// Specific method to insert a VSI
        /// </summary>
        /// <returns>Number of rows affected by the insert</returns>
        private int Insert()
        {
            log.Debug("Entering Insert VSI");

            int numRowsAffected = -1; // error code

            try
            {
                // Only ApplicantID is parameterized. The four ids are ints concatenated into the
                // text, and DateModified is set by the server's GETDATE().
                string sql = "INSERT INTO VSI ([ApplicantID],[RaceCodeId],[GenderId],[CountyId],[LanguageId],[DateModified])";
                sql += " VALUES (@ApplicantID, " + RaceCodeId + ", " + GenderId + ", " + CountyId + ", " + LanguageId + ", GETDATE());";

                // This passes through ExecuteNonQuery's codes, including -2 when the statement
                // threw.
                object rv = Utility.ExecuteNonQuery(sql, new SqlParameter("@ApplicantID", ApplicantID ?? ""));

                if (rv == null || !int.TryParse(rv.ToString(), out numRowsAffected))
                {
                    numRowsAffected = -1;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error inserting VSI ", ex);
            }

            return numRowsAffected;
        }

        /// <summary>
        /// Specific method to update a VSI
        /// </summary>
        /// <returns>Number of rows affected by the update</returns>
        private int Update()
        {
            log.Debug("Entering Update VSI");

            int numRowsAffected = -1; // error code

            try
            {
                int setCount = 0;

                // If no row is found, the returned VSI has a null ApplicantID. Equals then throws,
                // and the catch below leaves -1 as the result.
                VSI current = VSI.GetVSIByApplicantId(ApplicantID);
                if (!current.ApplicantID.Equals(ApplicantID))
                {
                    // -2 here means the stored row does not match this ApplicantID exactly as
                    // text.
                    return -2;
                }
                string sql = "UPDATE VSI SET ";

                // Only columns that differ from the stored row are added to the SET list. Each one
                // ends with ", ", and the DateModified clause completes the statement.
                if (current.RaceCodeId != RaceCodeId)
                {
                    sql += "RaceCodeId = " + RaceCodeId + ", ";
                    setCount++;
                }
                if (current.GenderId != GenderId)
                {
                    sql += "GenderId = " + GenderId + ", ";
                    setCount++;
                }
                if (current.CountyId != CountyId)
                {
                    sql += "CountyId = " + CountyId + ", ";
                    setCount++;
                }
                if (current.LanguageId != LanguageId)
                {
                    sql += "LanguageId = " + LanguageId + ", ";
                    setCount++;
                }

                // DateModified is touched only when at least one id actually changed.
                if (setCount > 0)
                {
                    sql += "DateModified = GETDATE() WHERE  ApplicantID = @ApplicantID;";

                    object rv = Utility.ExecuteNonQuery(sql, new SqlParameter("@ApplicantID", ApplicantID ?? ""));

                    if (rv == null || !int.TryParse(rv.ToString(), out numRowsAffected))
                    {
                        numRowsAffected = -1;
                    }
                }
                else
                {
                    // -3 from Update means nothing changed. Import uses -2 for the same case.
                    numRowsAffected = -3; // VSI records are the same
                }
            }
            catch (Exception ex)
            {
                log.Error("Error updating VSI ", ex);
            }

            return numRowsAffected;
        }

        /// <summary>
        /// This can be used during import processing which determines if this is an 
        /// INSERT or UPDATE
        /// </summary>
        /// <returns>Number of rows affected by the import</returns>
        internal int Import()
        {
            int numRowsAffected = -1;

            VSI current = VSI.GetVSIByApplicantId(ApplicantID);

            // A null ApplicantID is the not-found marker returned by GetVSIByApplicantId.
            if (current.ApplicantID == null)
            {
                numRowsAffected = Insert();
            }
            else
            {
                // Builds the same column-diff UPDATE as Update, but without Update's exact-ID
                // check.
                int setCount = 0;
                string sql = "UPDATE VSI SET ";

                if (RaceCodeId != current.RaceCodeId)
                {
                    sql += "RaceCodeId = " + RaceCodeId + ", ";
                    setCount++;
                }
                if (GenderId != current.GenderId)
                {
                    sql += "GenderId = " + GenderId + ", ";
                    setCount++;
                }
                if (CountyId != current.CountyId)
                {
                    sql += "CountyId = " + CountyId + ", ";
                    setCount++;
                }
                if (LanguageId != current.LanguageId)
                {
                    sql += "LanguageId = " + LanguageId + ", ";
                    setCount++;
                }

                if (setCount > 0)
                {
                    sql += "DateModified = GETDATE() WHERE ApplicantID = @ApplicantID;";

                    // The result comes straight from ExecuteNonQuery, so a thrown error shows up
                    // here as -2. That is the same value this method uses below for "no change".
                    numRowsAffected = Utility.ExecuteNonQuery(sql, new SqlParameter("@ApplicantID", ApplicantID ?? ""));
                }
                else
                {
                    numRowsAffected = -2; // VSI records do not need to be updated
                }
            }

            return numRowsAffected;
        }

        /// <summary>
        /// Used to determine if a VSI row already exists for this applicant.
        /// ApplicantID is the unique identifier
        /// </summary>
        /// <returns>T/F if the row exists in the DB</returns>
        private bool IsIdInDatabase()
        {
            bool exists = false;

            string sql = "SELECT ApplicantID FROM VSI WHERE [ApplicantID] = @ApplicantID;";
            // The lookup uses SQL comparison, but existence also requires the returned text to
            // equal ApplicantID exactly.
            object rv = Utility.ExecuteScalar(sql, new SqlParameter("@ApplicantID", ApplicantID ?? ""));

            if (rv != null  && ApplicantID.Equals(rv.ToString()))
            {
                exists = true;
            }

            return exists;
        }

        /// <summary>
        /// Returns a single VSI given the id 
        /// </summary>
        /// <param name="id">ID in the VSI table</param>
        /// <returns>VSI given the ID, empty if not found</returns>
        internal static VSI GetVSIByApplicantId(string id)
        {
            // An empty VSI is returned on not-found or error. Its ApplicantID is null and its ids
            // are 0.
            VSI c = new VSI();

            string sql = "SELECT ApplicantID, RaceCodeId, GenderId, CountyId, LanguageId, DateModified FROM VSI ";
            sql += "WHERE ApplicantID = @ApplicantID;";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@ApplicantID", id ?? "");
            SqlDataReader reader = null;

            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();

                if (reader.HasRows)
                {
                    // Only the first row is used. Any further rows with the same ApplicantID are
                    // ignored.
                    List<VSI> c_List = BuildCollection(reader);
                    if (c_List != null && c_List.Count > 0)
                    {
                        c = c_List[0];
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }

            return c;
        }

        /// <summary>
        /// Generic method to build a collection of VSIs from passed reader
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>List of VSIs</returns>
        private static List<VSI> BuildCollection(SqlDataReader reader)
        {
            List<VSI> list = new List<VSI>();

            while (reader.Read())
            {
                VSI c = new VSI();

                //ApplicantID, RaceCodeId, GenderId, CountyId, LanguageId, DateModified
                c.ApplicantID = reader.SafeGetString(0, "");
                // -1 is the fallback passed in for the id columns. It is distinct from the 0 used
                // elsewhere for "not found".
                c.RaceCodeId = reader.SafeGetInt32(1, -1);
                c.GenderId = reader.SafeGetInt32(2, -1);
                c.CountyId = reader.SafeGetInt32(3, -1);
                c.LanguageId = reader.SafeGetInt32(4, -1);
                c.DateModified = reader.SafeGetDateTime(5, new DateTime()); //datetime

                list.Add(c);
            }

            return list;
        }

        /// <summary>
        /// Looks up a string for gender and matches up with appropriate GenderId for the response
        /// </summary>
        /// <param name="g">String found on response from clearinghouse</param>
        /// <returns>Corresponding GenderID or 0 when not found</returns>
        internal static int GetGenderId(object g)
        {
            int genderId = -1;
            string gStr = (g == null) ? "" : g.ToString();

            // A numeric input is returned as-is without checking the lookup table. Only text is
            // matched against synonyms.
            if (!int.TryParse(gStr, out genderId))
            {
                // This is a substring match, so the first matching row wins. Input that is null or
                // empty becomes '%%', which matches any row with a non-null synonym.
                string sql = "SELECT GenderId FROM GenderLookUp WHERE NsccSynonym LIKE '%' + @Synonym + '%';";
                object rv = Utility.ExecuteScalar(sql, new SqlParameter("@Synonym", gStr));
                if (rv == null || !int.TryParse(rv.ToString(), out genderId))
                {
                    genderId = 0;
                }
            }

            return genderId;
        }

        /// <summary>
        /// Looks up the gender description given the id
        /// </summary>
        /// <param name="GenderId">integer GenderId</param>
        /// <returns>Gender Description</returns>
        internal static string GetGenderDesc(int GenderId)
        {
            string desc = "";
            // GenderId is an int, so building the statement by concatenation yields only a numeric
            // literal here.
            string sql = "SELECT GenderDescription FROM GenderLookUp WHERE GenderId = " + GenderId + ";";
            object rv = Utility.ExecuteScalar(sql);

            if(rv != null)
            {
                desc = rv.ToString();
            }

            return desc;
        }

        /// <summary>
        /// Looks up a string for RaceCode and matches up with appropriate RaceCodeId for the response
        /// </summary>
        /// <param name="r">String found on response from clearinghouse</param>
        /// <returns>Corresponding RaceCodeId or 0 when not found</returns>
        internal static int GetRaceCodeId(object r)
        {
            int raceCodeId = -1;
            string rStr = (r == null) ? "" : r.ToString();

            // Same rules as GetGenderId: numbers pass through, and text is matched as a substring
            // of the synonyms.
            if (!int.TryParse(rStr, out raceCodeId))
            {
                string sql = "SELECT RaceCodeId FROM RaceCodeLookUp WHERE NsccSynonym LIKE '%' + @Synonym + '%';";
                object rv = Utility.ExecuteScalar(sql, new SqlParameter("@Synonym", rStr));
                if (rv == null || !int.TryParse(rv.ToString(), out raceCodeId))
                {
                    raceCodeId = 0;
                }
            }

            return raceCodeId;
        }

        /// <summary>
        /// Looks up the race code description given the id
        /// </summary>
        /// <param name="RaceCodeId">Integer RaceCodeId</param>
        /// <returns>Race Code Description</returns>
        internal static string GetRaceDesc(int RaceCodeId)
        {
            string desc = "";
            string sql = "SELECT RaceCodeDescription FROM RaceCodeLookUp WHERE RaceCodeId = " + RaceCodeId + ";";
            object rv = Utility.ExecuteScalar(sql);

            if (rv != null)
            {
                desc = rv.ToString();
            }

            return desc;
        }

        /// <summary>
        /// Compares this record with newVsi and returns how many fields qualified, or -1 for a null
        /// or different applicant. Race and gender are copied into this when it has none. County
        /// and language are copied into this.
        /// </summary>
        public int Merge(VSI newVsi)
        {
            int updateCount = 0;

            if (newVsi == null || newVsi.ApplicantID != this.ApplicantID)
            {
                return -1;
            }
            else
            {
                try
                {
                    // Copied only when the current value is 0 and the incoming value is positive.
                    if (this.RaceCodeId == 0 && newVsi.RaceCodeId > 0)
                    {
                        this.RaceCodeId = newVsi.RaceCodeId;
                        updateCount++;
                    }
                    if (this.GenderId == 0 && newVsi.GenderId > 0)
                    {
                        this.GenderId = newVsi.GenderId;
                        updateCount++;
                    }
                    // A nonzero incoming county overwrites this record's county.
                    if (newVsi.CountyId != 0 && newVsi.CountyId != this.CountyId)
                    {
                        this.CountyId = newVsi.CountyId;
                        updateCount++;
                    }
                    // A nonzero incoming language overwrites this record's language.
                    if (newVsi.LanguageId != 0 && newVsi.LanguageId != this.LanguageId)
                    {
                        this.LanguageId = newVsi.LanguageId;
                        updateCount++;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Merge error", ex);
                    return -2;
                }

                return updateCount;
            }
        }

        /// <summary>
        /// ApplicantID is not compared, so two applicants with the same four ids are equal.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null || !(o is VSI))
                return false;

            VSI p = (VSI)o;

            if (p.RaceCodeId != this.RaceCodeId)
                return false;

            if (p.GenderId != this.GenderId)
                return false;

            if (p.CountyId != this.CountyId)
                return false;

            if (p.LanguageId != this.LanguageId)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Uses the same four fields as Equals. Example: race 3, gender 2, county 1, language 0
            // gives 3 ^ 512 ^ 65536 = 66051. Larger ids overlap the shifted bytes, which only adds
            // collisions.
            return RaceCodeId ^ (GenderId << 8) ^ (CountyId << 16) ^ (LanguageId << 24);
        }

        /// <summary>
        /// Given an ApplicantID, get the stored GenderId
        /// </summary>
        /// <param name="appId">An ApplicantID</param>
        /// <returns>int GenderId</returns>
        internal static int GetGenderIdByApplicantId(string appId)
        {
            int genderId = -1;
            string appIdStr = (appId == null) ? "" : appId.ToString();

            // A blank id returns -1. A missing row, NULL, or failed query returns 0.
            if (!string.IsNullOrWhiteSpace(appIdStr))
            {
                string sql = "SELECT GenderId FROM VSI WHERE ApplicantID = @ApplicantID;";
                object rv = Utility.ExecuteScalar(sql, new SqlParameter("@ApplicantID", appIdStr));
                if (rv == null || !int.TryParse(rv.ToString(), out genderId))
                {
                    genderId = 0;
                }
            }

            return genderId;
        }

        /// <summary>
        /// Given an ApplicantID, get the stored RaceCodeId
        /// </summary>
        /// <param name="appId">An ApplicantID</param>
        /// <returns>int RaceCodeId</returns>
        internal static int GetRaceCodeIdByApplicantId(object appId)
        {
            int raceCodeId = -1;
            string appIdStr = (appId == null) ? "" : appId.ToString();

            // Same return rules as GetGenderIdByApplicantId. Any object is accepted and converted
            // with ToString().
            if (!string.IsNullOrWhiteSpace(appIdStr))
            {
                string sql = "SELECT RaceCodeId FROM VSI WHERE ApplicantID = @ApplicantID;";
                object rv = Utility.ExecuteScalar(sql, new SqlParameter("@ApplicantID", appIdStr));
                if (rv == null || !int.TryParse(rv.ToString(), out raceCodeId))
                {
                    raceCodeId = 0;
                }
            }

            return raceCodeId;
        }
    }
}
