/*
 * Keeps rows of the [Participant Tracking-Classes] table in step with applicant transcripts. Each
 * instance holds one student's name, enrollment, campus and a term/grade text pair for each of
 * nineteen tracked courses. GetAllParticipantTrackingClasses reads every row through
 * BuildCollection, and AddGrades overwrites pairs from the student's transcript entries. Save
 * writes the instance back with an UPDATE keyed on Student ID, but only after GetPtcId has found
 * that row. FillExportFields chains these steps for the whole table, while GetFromDatabase fills
 * one instance from applicant and case manager records instead of from the table.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Reflection;

namespace dravavio.Entity
{
    /// <summary>
    /// Instances only carry values; every database read and write goes through the static methods,
    /// which take the instance as an argument, so the instance methods here just pass this along.
    /// </summary>
    public class ParticipantTrackingClasses
    {
        /// <summary>
        /// Shared by all instances and used for the SQL failures that Update and
        /// GetAllParticipantTrackingClasses catch and log instead of rethrowing.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once when the type is first used. If the named entry is absent from configuration,
        /// the indexer returns null and ToString throws during type initialization, so no member of
        /// this class can run.
        /// </summary>
        static string connectionString = ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

 
        /// <summary>
        /// Key of the row, matched against [Student ID] in every query; Update and GetPtcId both
        /// depend on it being set.
        /// </summary>
        string _ApplicantId;
        string _first;
        string _last;
        string _TrainingLocation;
        /// <summary>
        /// Backs NSCCstudent, which is stored in the [Full or Part Time Enrollment] column rather
        /// than a column of its own name.
        /// </summary>
        string _nscc;
        /// <summary>
        /// From here on the fields come in term/grade pairs, one pair per course. After
        /// BuildCollection they hold the raw column text. After AddGrades, a matched course holds
        /// the descriptions returned by ApplicantTranscript instead of ids, despite the Id suffix.
        /// </summary>
        string _CIS195TermId;
        string _CIS195GradeId;
        string _CIS195aTermId;
        string _CIS195aGradeId;
        string _IND120TermId;
        string _IND120GradeId;
        string _IND121TermId;
        string _IND121GradeId;
        string _IND122TermId;
        string _IND122GradeId;
        string _IND131TermId;
        string _IND131GradeId;
        string _IND132TermId;
        string _IND132GradeId;
        string _IND134TermId;
        string _IND134GradeId;
        string _IND140TermId;
        string _IND140GradeId;
        string _IND223TermId;
        string _IND223GradeId;
        string _IND232TermId;
        string _IND232GradeId;
        string _PLC200TermId;
        string _PLC200GradeId;
        string _PLC210TermId;
        string _PLC210GradeId;
        string _PLC220TermId;
        string _PLC220GradeId;
        string _PLC230TermId;
        string _PLC230GradeId;
        string _IND105TermId;
        string _IND105GradeId;
        string _IND100TermId;
        string _IND100GradeId;
        string _CPT3TermId;
        string _CPT3GradeId;
        string _CPT4TermId;
        string _CPT4GradeId;


        /// <summary>
        /// Written to no column by Update; it only selects the row through the WHERE clause, so
        /// changing it redirects the update to another student's row.
        /// </summary>
        public string ApplicantId
        {
            get { return _ApplicantId; }
            set { _ApplicantId = value; }
        }

        public string FirstName
        {
            get { return _first; }
            set { _first = value; }
        }

        public string LastName
        {
            get { return _last; }
            set { _last = value; }
        }
        /// <summary>
        /// Read from and written to the [Campus] column.
        /// </summary>
        public string TrainingLocation
        {
            get { return _TrainingLocation; }
            set { _TrainingLocation = value; }
        }
        /// <summary>
        /// Read from and written to [Full or Part Time Enrollment]. GetFromDatabase fills it by
        /// calling ToString on the case manager's value.
        /// </summary>
        public string NSCCstudent
        {
            get { return _nscc; }
            set { _nscc = value; }
        }
        public string CIS195TermId
        {
            get { return _CIS195TermId; }
            set { _CIS195TermId = value; }
        }
        public string CIS195GradeId
        {
            get { return _CIS195GradeId; }
            set { _CIS195GradeId = value; }
        }
        public string CIS195aTermId
        {
            get { return _CIS195aTermId; }
            set { _CIS195aTermId = value; }
        }
        public string CIS195aGradeId
        {
            get { return _CIS195aGradeId; }
            set { _CIS195aGradeId = value; }
        }
        public string IND120TermId
        {
            get { return _IND120TermId; }
            set { _IND120TermId = value; }
        }
        public string IND120GradeId
        {
            get { return _IND120GradeId; }
            set { _IND120GradeId = value; }
        }
        public string IND121TermId
        {
            get { return _IND121TermId; }
            set { _IND121TermId = value; }
        }
        public string IND121GradeId
        {
            get { return _IND121GradeId; }
            set { _IND121GradeId = value; }
        }
        public string IND122TermId
        {
            get { return _IND122TermId; }
            set { _IND122TermId = value; }
        }
        public string IND122GradeId
        {
            get { return _IND122GradeId; }
            set { _IND122GradeId = value; }
        }
        public string IND131TermId
        {
            get { return _IND131TermId; }
            set { _IND131TermId = value; }
        }
        public string IND131GradeId
        {
            get { return _IND131GradeId; }
            set { _IND131GradeId = value; }
        }
        public string IND132TermId
        {
            get { return _IND132TermId; }
            set { _IND132TermId = value; }
        }
        public string IND132GradeId
        {
            get { return _IND132GradeId; }
            set { _IND132GradeId = value; }
        }
        public string IND134TermId
        {
            get { return _IND134TermId; }
            set { _IND134TermId = value; }
        }
        public string IND134GradeId
        {
            get { return _IND134GradeId; }
            set { _IND134GradeId = value; }
        }
        public string IND140TermId
        {
            get { return _IND140TermId; }
            set { _IND140TermId = value; }
        }
        public string IND140GradeId
        {
            get { return _IND140GradeId; }
            set { _IND140GradeId = value; }
        }
        public string IND223TermId
        {
            get { return _IND223TermId; }
            set { _IND223TermId = value; }
        }
        public string IND223GradeId
        {
            get { return _IND223GradeId; }
            set { _IND223GradeId = value; }
        }
        public string IND232TermId
        {
            get { return _IND232TermId; }
            set { _IND232TermId = value; }
        }
        public string IND232GradeId
        {
            get { return _IND232GradeId; }
            set { _IND232GradeId = value; }
        }
        public string PLC200TermId
        {
            get { return _PLC200TermId; }
            set { _PLC200TermId = value; }
        }
        public string PLC200GradeId
        {
            get { return _PLC200GradeId; }
            set { _PLC200GradeId = value; }
        }
        public string PLC210TermId
        {
            get { return _PLC210TermId; }
            set { _PLC210TermId = value; }
        }
        public string PLC210GradeId
        {
            get { return _PLC210GradeId; }
            set { _PLC210GradeId = value; }
        }
        public string PLC220TermId
        {
            get { return _PLC220TermId; }
            set { _PLC220TermId = value; }
        }
        public string PLC220GradeId
        {
            get { return _PLC220GradeId; }
            set { _PLC220GradeId = value; }
        }
        public string PLC230TermId
        {
            get { return _PLC230TermId; }
            set { _PLC230TermId = value; }
        }
        public string PLC230GradeId
        {
            get { return _PLC230GradeId; }
            set { _PLC230GradeId = value; }
        }
        /// <summary>
        /// IND105 maps to [Class 16 - MSSC CPT1] / [Grade 16] in both Update and BuildCollection,
        /// not to a column named after IND105.
        /// </summary>
        public string IND105TermId
        {
            get { return _IND105TermId; }
            set { _IND105TermId = value; }
        }
        public string IND105GradeId
        {
            get { return _IND105GradeId; }
            set { _IND105GradeId = value; }
        }
        /// <summary>
        /// IND100 maps to [Class 17 - MSSC CPT2] / [Grade 17]; keep this pairing identical in
        /// Update and BuildCollection.
        /// </summary>
        public string IND100TermId
        {
            get { return _IND100TermId; }
            set { _IND100TermId = value; }
        }
        public string IND100GradeId
        {
            get { return _IND100GradeId; }
            set { _IND100GradeId = value; }
        }
        public string CPT3TermId
        {
            get { return _CPT3TermId; }
            set { _CPT3TermId = value; }
        }
        public string CPT3GradeId
        {
            get { return _CPT3GradeId; }
            set { _CPT3GradeId = value; }
        }
        public string CPT4TermId
        {
            get { return _CPT4TermId; }
            set { _CPT4TermId = value; }
        }
        public string CPT4GradeId
        {
            get { return _CPT4GradeId; }
            set { _CPT4GradeId = value; }
        }


        /// <summary>
        /// Instance shortcut for the static Save, with the same return value.
        /// </summary>
        public string Save()
        {
            return Save(this);
        }

        /// <summary>
        /// Writes the instance only when its row already exists. The returned string is the Student
        /// ID that GetPtcId found, or empty when no row matches; it is not the result of Update, so
        /// a logged SQL failure during the update still returns the id.
        /// </summary>
        public static string Save(ParticipantTrackingClasses ptc)
        {
            string newId;

            // The existence check has to come first because Update is a plain UPDATE and would
            // silently touch zero rows for an unknown id.
            newId = GetPtcId(ptc);
            if (string.IsNullOrWhiteSpace(newId))
            {
            }
            else
            {
                Update(ptc);
            }

            return newId;
        }

        /// <summary>
        /// Update all participent tracking classes.
        /// </summary>
        public static void FillExportFields()
        {
            List<ParticipantTrackingClasses> ptcs;

            ptcs = GetAllParticipantTrackingClasses();
            foreach (ParticipantTrackingClasses ptc in ptcs)
            {
                // Must run before Save, since Save writes whatever the instance holds at that
                // moment.
                AddGrades(ptc);
                ptc.Save();
            }

        }

        /// <summary>
        /// Look up the applicants grade from the applicant transaction table.  Used for grade export.
        /// </summary>
        /// <param name="ptc"></param>
        /// <returns></returns>
        internal static int AddGrades(ParticipantTrackingClasses ptc)
        {
            int gnum = 0;
            List<ApplicantTranscript> ats;
            string coursePrefix;

            // Each entry's grade and term ids are turned into display text through
            // ApplicantTranscript's lookups, one pair of calls per matched entry.
            ats = ApplicantTranscript.GetApplicantTranscriptByApplicantId(ptc.ApplicantId);
            foreach (ApplicantTranscript at in ats)
            {
                gnum++;
                // The first seven characters pick the column pair, so CoursesId must be at least
                // seven characters long or Substring throws and stops the rest of the pass. For
                // example, "IND120-01" gives "IND120-". The trailing dash in the case labels keeps
                // "CIS195-" apart from "CIS195a". The CPT codes are one character shorter, so
                // "CPT3-01" gives "CPT3-".
                coursePrefix = at.CoursesId.Substring(0, at.CoursesId.StartsWith("CPT") ? 5 : 7);
                // Cases must equal the prefix exactly, including case. For example, "PLC210-02"
                // gives "PLC210-" and fills the PLC210 pair, which Update writes to [Class 13] and
                // [Grade 13]. A prefix with no case, such as one from an untracked course, falls
                // to default and changes nothing.
                switch (coursePrefix)
                {
                    case "CIS195-":
                        ptc.CIS195GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.CIS195TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    // Unlike the other cases, a CIS195a entry clears both fields to empty strings
                    // instead of copying the transcript's grade and term. Update will then write
                    // '' into [Class 2] and [Grade 2].
                    case "CIS195a":
                        ptc.CIS195aGradeId = "";
                        ptc.CIS195aTermId = "";
                        break;
                    case "IND120-":
                        ptc.IND120GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND120TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND121-":
                        ptc.IND121GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND121TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND122-":
                        ptc.IND122GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND122TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND131-":
                        ptc.IND131GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND131TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND132-":
                        ptc.IND132GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND132TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND134-":
                        ptc.IND134GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND134TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND140-":
                        ptc.IND140GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND140TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND223-":
                        ptc.IND223GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND223TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND232-":
                        ptc.IND232GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND232TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "PLC200-":
                        ptc.PLC200GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.PLC200TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "PLC210-":
                        ptc.PLC210GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.PLC210TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "PLC220-":
                        ptc.PLC220GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.PLC220TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "PLC230-":
                        ptc.PLC230GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.PLC230TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND105-":
                        ptc.IND105GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND105TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "IND100-":
                        ptc.IND100GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.IND100TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "CPT3-":
                        ptc.CPT3GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.CPT3TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    case "CPT4-":
                        ptc.CPT4GradeId = ApplicantTranscript.GetGradeDescFromGradeId(at.GradeId);
                        ptc.CPT4TermId = ApplicantTranscript.GetTermFromTermId(at.TermId);
                        break;
                    default:
                        break;
                }
            }

            return gnum;
        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a single-quoted SQL literal; for
        /// example, a value with one apostrophe comes back with two. A null input stays null, and
        /// when the caller concatenates it, C# treats it as empty, so the column is written as ''.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds one UPDATE that sets every name, enrollment, campus and course column from the
        /// instance, matched on [Student ID]. Column names must match the table text exactly,
        /// including the double space in the Class 10 name. On success it returns the instance's
        /// ApplicantId; on a logged exception it returns "".
        /// </summary>
        static string Update(ParticipantTrackingClasses ptc)
        {
            string ApplicantId = "";
            string sql = "UPDATE [Participant Tracking-Classes] SET [Last Name] = '" + SqlText(ptc.LastName) + "', [First Name] = '";

            sql = sql + SqlText(ptc.FirstName) + "', [Full or Part Time Enrollment] = '" + SqlText(ptc.NSCCstudent) + "', [Campus] = '" + SqlText(ptc.TrainingLocation) + "'";
            // The course pairs are written in the same order that BuildCollection reads them,
            // Class n with Grade n, so a term value always lands in a Class column and a grade
            // value in the matching Grade column.
            sql = sql + ", [Class 1 - CIS195 Networking Essentials - CIP 110201] = '" + SqlText(ptc.CIS195TermId) + "', [Grade 1] = '";
            sql = sql + SqlText(ptc.CIS195GradeId) + "', [Class 2 - CIS195a Network Fundamentals] = '" + SqlText(ptc.CIS195aTermId) + "', [Grade 2] = '";
            sql = sql + SqlText(ptc.CIS195aGradeId) + "', [Class 3 - IND120 Industrial Electricity I - CIP 150303] = '" + SqlText(ptc.IND120TermId);
            sql = sql + "', [Grade 3] = '" + SqlText(ptc.IND120GradeId) + "', [Class 4 - IND121 Industrial Electricity II - CIP 150303] = '";
            sql = sql + SqlText(ptc.IND121TermId) + "', [Grade 4] = '" + SqlText(ptc.IND121GradeId) + "', [Class 5 - IND122 Industrial Wiring - CIP 150303] = '";
            sql = sql + SqlText(ptc.IND122TermId) + "', [Grade 5] = '" + SqlText(ptc.IND122GradeId) + "', [Class 6 - IND131 Industrial Pipefitting - CIP 460502] = '";
            sql = sql + SqlText(ptc.IND131TermId) + "', [Grade 6] = '" + SqlText(ptc.IND131GradeId) + "', [Class 7 - IND132 Benchwork - CIP 480501] = '";
            sql = sql + SqlText(ptc.IND132TermId) + "', [Grade 7] = '" + SqlText(ptc.IND132GradeId) + "', [Class 8 - IND134 Industrial Fluid Power I - CIP 151103] = '";
            sql = sql + SqlText(ptc.IND134TermId) + "', [Grade 8] = '" + SqlText(ptc.IND134GradeId) + "', [Class 9 - IND140 Principles of Machining - CIP 480501] = '";
            sql = sql + SqlText(ptc.IND140TermId) + "', [Grade 9] = '" + SqlText(ptc.IND140GradeId) + "', [Class 10 - IND223 Motors & Controls (NSF)  - CIP 150303] = '";
            sql = sql + SqlText(ptc.IND223TermId) + "', [Grade 10] = '" + SqlText(ptc.IND223GradeId) + "', [Class 11 - IND232 Machine Repair - CIP 470303] = '";
            sql = sql + SqlText(ptc.IND232TermId) + "', [Grade 11] = '" + SqlText(ptc.IND232GradeId) + "', [Class 12 - PLC200 PLC1 (NSF) - CIP 150406] = '";
            sql = sql + SqlText(ptc.PLC200TermId) + "', [Grade 12] = '" + SqlText(ptc.PLC200GradeId) + "', [Class 13 - PLC210 PLC2 - CIP 150406] = '";
            sql = sql + SqlText(ptc.PLC210TermId) + "', [Grade 13] = '" + SqlText(ptc.PLC210GradeId) + "', [Class 14 - PLC220 PLC3 - CIP 150404] = '";
            sql = sql + SqlText(ptc.PLC220TermId) + "', [Grade 14] = '" + SqlText(ptc.PLC220GradeId) + "', [Class 15 - PLC230 Servo & Robotics (NSF) - CIP 150406] = '";
            sql = sql + SqlText(ptc.PLC230TermId) + "', [Grade 15] = '" + SqlText(ptc.PLC230GradeId) + "', [Class 16 - MSSC CPT1] = '" + SqlText(ptc.IND105TermId) + "', [Grade 16] = '" + SqlText(ptc.IND105GradeId);
            sql = sql + "', [Class 17 - MSSC CPT2] = '" + SqlText(ptc.IND100TermId) + "', [Grade 17] = '" + SqlText(ptc.IND100GradeId);
            sql = sql + "', [Class 18 - MSSC CPT3] = '" + SqlText(ptc.CPT3TermId) + "', [Grade 18] = '" + SqlText(ptc.CPT3GradeId);
            sql = sql + "', [Class 19 - MSSC CPT4] = '" + SqlText(ptc.CPT4TermId) + "', [Grade 19] = '" + SqlText(ptc.CPT4GradeId);

            // Only the WHERE clause limits the update, so a Student ID shared by several rows
            // would update all of them with the same values.
            sql = sql + "' WHERE [Student ID] = '" + SqlText(ptc.ApplicantId) + "';";
            try
            {
                // Errors from execution are caught below and only logged, so callers never see an
                // exception from this method.
                Utility.ExecuteNonQuery(sql);
                ApplicantId = ptc.ApplicantId;
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }

            return ApplicantId;
        }

        /// <summary>
        /// Returns the stored [Student ID] when a row with the instance's ApplicantId exists,
        /// otherwise "". Save treats an empty or whitespace result as "no row". A null ApplicantId
        /// produces the literal '', which matches only rows whose id is empty.
        /// </summary>
        static string GetPtcId(ParticipantTrackingClasses ptc)
        {
            string ApplicantId = "";
            string sql = "SELECT [Student ID] FROM [Participant Tracking-Classes] WHERE [Student ID] = '";

            sql = sql + SqlText(ptc.ApplicantId) + "';";
            object obj = Utility.ExecuteScalar(sql);
            // ExecuteScalar gives null when the query returns no row, which leaves the result at
            // "".
            if (obj != null)
            {
                ApplicantId = obj.ToString();
            }

            return ApplicantId;
        }

        /// <summary>
        /// Reads the whole table with no filter or ordering and returns one instance per row. An
        /// empty table or an exception yields an empty list, because the list is created before the
        /// query and the error is only logged.
        /// </summary>
        public static List<ParticipantTrackingClasses> GetAllParticipantTrackingClasses()
        {

            List<ParticipantTrackingClasses> ptcs = new List<ParticipantTrackingClasses>();

            string sql = "SELECT [Student ID],[First Name],[Last Name],[Full or Part Time Enrollment],[Campus]";
            sql += ",[Class 1 - CIS195 Networking Essentials - CIP 110201],[Grade 1],[Class 2 - CIS195a Network Fundamentals]";
            sql += ",[Grade 2],[Class 3 - IND120 Industrial Electricity I - CIP 150303],[Grade 3]";
            sql += ",[Class 4 - IND121 Industrial Electricity II - CIP 150303],[Grade 4]";
            sql += ",[Class 5 - IND122 Industrial Wiring - CIP 150303],[Grade 5]";
            sql += ",[Class 6 - IND131 Industrial Pipefitting - CIP 460502],[Grade 6],[Class 7 - IND132 Benchwork - CIP 480501]";
            sql += ",[Grade 7],[Class 8 - IND134 Industrial Fluid Power I - CIP 151103],[Grade 8]";
            sql += ",[Class 9 - IND140 Principles of Machining - CIP 480501],[Grade 9]";
            sql += ",[Class 10 - IND223 Motors & Controls (NSF)  - CIP 150303],[Grade 10]";
            sql += ",[Class 11 - IND232 Machine Repair - CIP 470303],[Grade 11],[Class 12 - PLC200 PLC1 (NSF) - CIP 150406]";
            sql += ",[Grade 12],[Class 13 - PLC210 PLC2 - CIP 150406],[Grade 13],[Class 14 - PLC220 PLC3 - CIP 150404],[Grade 14]";
            sql += ",[Class 15 - PLC230 Servo & Robotics (NSF) - CIP 150406],[Grade 15],[Class 16 - MSSC CPT1],[Grade 16]";
            sql += ",[Class 17 - MSSC CPT2],[Grade 17],[Class 18 - MSSC CPT3],[Grade 18],[Class 19 - MSSC CPT4],[Grade 19]";
            // Column positions in this list are the indexes BuildCollection reads, so adding,
            // removing or reordering a column here means shifting every index there.
            sql += " FROM [Participant Tracking-Classes]";

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(sql, conn);
            SqlDataReader reader = null;

            try
            {
                conn.Open();
                reader = cmd.ExecuteReader();
                // BuildCollection is called only when there are rows, replacing the empty list
                // made above.
                if (reader.HasRows)
                {
                    ptcs = BuildCollection(reader);
                }
            }
            catch (Exception ex)
            {
                log.Error("SQL error", ex);
            }
            // Closing happens outside the try so the connection is released after both success and
            // a caught error.
            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }

            return ptcs;

        }

        /// <summary>
        /// Consumes the reader to the end, building one instance per row. It reads by position, so
        /// it depends on the SELECT in GetAllParticipantTrackingClasses. Index 3 is enrollment and
        /// index 4 is campus, even though the assignments appear in the opposite order.
        /// </summary>
        static List<ParticipantTrackingClasses> BuildCollection(SqlDataReader reader)
        {
            List<ParticipantTrackingClasses> ptcs = new List<ParticipantTrackingClasses>();

            while (reader.Read())
            {
                ParticipantTrackingClasses ptc = new ParticipantTrackingClasses();
                // SafeGetString is used for every column, so each property gets whatever that
                // helper returns for a database null rather than the reader throwing.
                ptc.ApplicantId = reader.SafeGetString(0);
                ptc.FirstName = reader.SafeGetString(1);
                ptc.LastName = reader.SafeGetString(2);
                ptc.TrainingLocation = reader.SafeGetString(4);
                ptc.NSCCstudent = reader.SafeGetString(3);
                // Indexes 5 to 42 go in term/grade pairs: odd indexes are Class columns and even
                // indexes are Grade columns. For example, 27 and 28 are [Class 12] and [Grade 12]
                // for PLC200.
                ptc.CIS195TermId = reader.SafeGetString(5);
                ptc.CIS195GradeId = reader.SafeGetString(6);
                ptc.CIS195aTermId = reader.SafeGetString(7);
                ptc.CIS195aGradeId = reader.SafeGetString(8);
                ptc.IND120TermId = reader.SafeGetString(9);
                ptc.IND120GradeId = reader.SafeGetString(10);
                ptc.IND121TermId = reader.SafeGetString(11);
                ptc.IND121GradeId = reader.SafeGetString(12);
                ptc.IND122TermId = reader.SafeGetString(13);
                ptc.IND122GradeId = reader.SafeGetString(14);
                ptc.IND131TermId = reader.SafeGetString(15);
                ptc.IND131GradeId = reader.SafeGetString(16);
                ptc.IND132TermId = reader.SafeGetString(17);
                ptc.IND132GradeId = reader.SafeGetString(18);
                ptc.IND134TermId = reader.SafeGetString(19);
                ptc.IND134GradeId = reader.SafeGetString(20);
                ptc.IND140TermId = reader.SafeGetString(21);
                ptc.IND140GradeId = reader.SafeGetString(22);
                ptc.IND223TermId = reader.SafeGetString(23);
                ptc.IND223GradeId = reader.SafeGetString(24);
                ptc.IND232TermId = reader.SafeGetString(25);
                ptc.IND232GradeId = reader.SafeGetString(26);
                ptc.PLC200TermId = reader.SafeGetString(27);
                ptc.PLC200GradeId = reader.SafeGetString(28);
                ptc.PLC210TermId = reader.SafeGetString(29);
                ptc.PLC210GradeId = reader.SafeGetString(30);
                ptc.PLC220TermId = reader.SafeGetString(31);
                ptc.PLC220GradeId = reader.SafeGetString(32);
                ptc.PLC230TermId = reader.SafeGetString(33);
                ptc.PLC230GradeId = reader.SafeGetString(34);
                ptc.IND105TermId = reader.SafeGetString(35);
                ptc.IND105GradeId = reader.SafeGetString(36);
                ptc.IND100TermId = reader.SafeGetString(37);
                ptc.IND100GradeId = reader.SafeGetString(38);
                ptc.CPT3TermId = reader.SafeGetString(39);
                ptc.CPT3GradeId = reader.SafeGetString(40);
                ptc.CPT4TermId = reader.SafeGetString(41);
                ptc.CPT4GradeId = reader.SafeGetString(42);
                ptcs.Add(ptc);
            }

            return ptcs;
        }

        internal static string ImportAllParticipantTrackingClasses()
        {
            string result = "";

            return result;
        }

        internal static void GenerateSelneRenGradeData()
        {
        }

        /// <summary>
        /// Fills this instance from other records instead of from the table: name and campus from
        /// the applicant, enrollment from the case manager, then course pairs from transcripts
        /// through AddGrades. Nothing happens when ApplicantId is null, empty or whitespace. The
        /// instance is not saved here; call Save afterwards to write it.
        /// </summary>
        internal void GetFromDatabase()
        {
            if (_ApplicantId != null && !string.IsNullOrWhiteSpace(_ApplicantId))
            {
                Applicant app = Applicant.GetApplicantByApplicantId(_ApplicantId);
                _first = app.FirstName;
                _last = app.LastName;
                _TrainingLocation = app.TrainingLocation;
                ApplicantCaseManager acm = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId(_ApplicantId);
                // Stored as text via ToString, which is the form Update writes into [Full or Part
                // Time Enrollment].
                _nscc = acm.NSCCstudent.ToString();
                // Runs last so that transcript values overwrite any course fields already set on
                // this instance; course fields without a matching transcript keep their earlier
                // values.
                AddGrades(this);
            }
        }
    }
}
