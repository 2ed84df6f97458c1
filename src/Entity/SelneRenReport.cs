/*
 * Builds a report table with one row per applicant, rebuilding the table on each run.
 * GenerateWSReport is the entry point. It empties the table, creates one record for each
 * qualifying applicant, fills each record through the Add*ToReport lookups, and inserts it with
 * Save. Every field is kept as preformatted text, and fields no lookup sets are inserted as empty
 * strings. The static connection string and logger are shared by all methods. Errors are logged,
 * not rethrown, so a record can be saved with only some of its fields filled.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using log4net;
using System.Reflection;

namespace dravavio.Entity
{
    public class SelneRenReport
    {
        #region Properties
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Read once, when the type is first used. If the named connection string is absent, the
        /// indexer yields null, ToString throws, and the type initializer fails, so no method of
        /// this class can run.
        /// </summary>
        private static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        /// <summary>
        /// Each backing field holds display text for one column of the report table. Dates use
        /// "M/d/yyyy", and numbers are already formatted, so Save writes them as they are.
        /// </summary>
        private string uniqueIdentifier;
        private string enrollmentDate;
        private string campus;
        private string age;
        private string gender;
        private string firstGenStudent;
        private string empStatusAtStart;
        private string programOfStudy;
        private string estGradDate;
        private string startDate;
        private string priorCredits;
        private string taaccctCredits;
        private string gpa;
        private string taaccctGPA;
        private string cIS195Term;
        private string cIS195Grade;
        private string cIS195aTerm;
        private string cIS195aGrade;
        private string iND120Term;
        private string iND120Grade;
        private string iND121Term;
        private string iND121Grade;
        private string iND122Term;
        private string iND122Grade;
        private string iND131Term;
        private string iND131Grade;
        private string iND132Term;
        private string iND132Grade;
        private string iND134Term;
        private string iND134Grade;
        private string iND140Term;
        private string iND140Grade;
        private string iND223Term;
        private string iND223Grade;
        private string iND232Term;
        private string iND232Grade;
        private string pLC200Term;
        private string pLC200Grade;
        private string pLC210Term;
        private string pLC210Grade;
        private string pLC220Term;
        private string pLC220Grade;
        private string pLC230Term;
        private string pLC230Grade;
        private string iND105Term;
        private string iND105Grade;
        private string iND100Term;
        private string iND100Grade;        
        private string cPT3Term;
        private string cPT3Grade;
        private string cPT4Term;
        private string cPT4Grade;
        private string retentionStatus;
        private string completionStatus;
        private string exitReason;
        private string iAMCert;
        private string pLCCert;
        private string iECert;
        private string iMCert;
        private string industryCredentials;
        private string cCAccess;
        private string cCContacts;
        private string wageAtPrgmStart;
        private string wageDuringProgram;
        private string wageAfterProgram;
        private string wageIncrease;
        private string exitDate;
        private string reportEndDate;


        /// <summary>
        /// Holds the last six characters of a nine-character ApplicantId. Every Add* lookup turns
        /// this value back into an ApplicantId, so its format must stay in step with that
        /// rebuilding.
        /// </summary>
        public string UniqueIdentifier  
        {
            get
            {
                return uniqueIdentifier;
            }
            set
            {
                uniqueIdentifier = value;
            }
        }

        public string EnrollmentDate 
        {
            get
            {
                return enrollmentDate;
            }
            set
            {
                enrollmentDate = value;
            }
        }

        public string Campus 
        {
            get
            {
                return campus;
            }
            set
            {
                campus = value;
            }
        }

        public string Age  
        {
            get
            {
                return age;
            }
            set
            {
                age = value;
            }
        }

        public string Gender 
        {
            get
            {
                return gender;
            }
            set
            {
                gender = value;
            }
        }

        public string FirstGenStudent  
        {
            get
            {
                return firstGenStudent;
            }
            set
            {
                firstGenStudent = value;
            }
        }

        public string EmpStatusAtStart 
        {
            get
            {
                return empStatusAtStart;
            }
            set
            {
                empStatusAtStart = value;
            }
        }

        public string ProgramOfStudy  
        {
            get
            {
                return programOfStudy;
            }
            set
            {
                programOfStudy = value;
            }
        }

        public string EstGradDate 
        {
            get
            {
                return estGradDate;
            }
            set
            {
                estGradDate = value;
            }
        }

        public string StartDate  
        {
            get
            {
                return startDate;
            }
            set
            {
                startDate = value;
            }
        }

        public string PriorCredits 
        {
            get
            {
                return priorCredits;
            }
            set
            {
                priorCredits = value;
            }
        }

        public string TaaccctCredits 
        {
            get
            {
                return taaccctCredits;
            }
            set
            {
                taaccctCredits = value;
            }
        }

        public string GPA  
        {
            get
            {
                return gpa;
            }
            set
            {
                gpa = value;
            }
        }

        public string TaaccctGPA  
        {
            get
            {
                return taaccctGPA;
            }
            set
            {
                taaccctGPA = value;
            }
        }

        public string CIS195Term 
        {
            get
            {
                return cIS195Term;
            }
            set
            {
                cIS195Term = value;
            }
        }

        public string CIS195Grade  
        {
            get
            {
                return cIS195Grade;
            }
            set
            {
                cIS195Grade = value;
            }
        }

        public string CIS195aTerm  
        {
            get
            {
                return cIS195aTerm;
            }
            set
            {
                cIS195aTerm = value;
            }
        }

        public string CIS195aGrade 
        {
            get
            {
                return cIS195aGrade;
            }
            set
            {
                cIS195aGrade = value;
            }
        }

        public string IND120Term 
        {
            get
            {
                return iND120Term;
            }
            set
            {
                iND120Term = value;
            }
        }

        public string IND120Grade 
        {
            get
            {
                return iND120Grade;
            }
            set
            {
                iND120Grade = value;
            }
        }

        public string IND121Term 
        {
            get
            {
                return iND121Term;
            }
            set
            {
                iND121Term = value;
            }
        }

        public string IND121Grade 
        {
            get
            {
                return iND121Grade;
            }
            set
            {
                iND121Grade = value;
            }
        }

        public string IND122Term 
        {
            get
            {
                return iND122Term;
            }
            set
            {
                iND122Term = value;
            }
        }

        public string IND122Grade 
        {
            get
            {
                return iND122Grade;
            }
            set
            {
                iND122Grade = value;
            }
        }

        public string IND131Term  
        {
            get
            {
                return iND131Term;
            }
            set
            {
                iND131Term = value;
            }
        }

        public string IND131Grade  
        {
            get
            {
                return iND131Grade;
            }
            set
            {
                iND131Grade = value;
            }
        }

        public string IND132Term  
        {
            get
            {
                return iND132Term;
            }
            set
            {
                iND132Term = value;
            }
        }

        public string IND132Grade  
        {
            get
            {
                return iND132Grade;
            }
            set
            {
                iND132Grade = value;
            }
        }

        public string IND134Term 
        {
            get
            {
                return iND134Term;
            }
            set
            {
                iND134Term = value;
            }
        }

        public string IND134Grade  
        {
            get
            {
                return iND134Grade;
            }
            set
            {
                iND134Grade = value;
            }
        }

        public string IND140Term 
        {
            get
            {
                return iND140Term;
            }
            set
            {
                iND140Term = value;
            }
        }

        public string IND140Grade  
        {
            get
            {
                return iND140Grade;
            }
            set
            {
                iND140Grade = value;
            }
        }

        public string IND223Term 
        {
            get
            {
                return iND223Term;
            }
            set
            {
                iND223Term = value;
            }
        }

        public string IND223Grade  
        {
            get
            {
                return iND223Grade;
            }
            set
            {
                iND223Grade = value;
            }
        }

        public string IND232Term 
        {
            get
            {
                return iND232Term;
            }
            set
            {
                iND232Term = value;
            }
        }

        public string IND232Grade 
        {
            get
            {
                return iND232Grade;
            }
            set
            {
                iND232Grade = value;
            }
        }

        public string PLC200Term 
        {
            get
            {
                return pLC200Term;
            }
            set
            {
                pLC200Term = value;
            }
        }

        public string PLC200Grade 
        {
            get
            {
                return pLC200Grade;
            }
            set
            {
                pLC200Grade = value;
            }
        }

        public string PLC210Term 
        {
            get
            {
                return pLC210Term;
            }
            set
            {
                pLC210Term = value;
            }
        }

        public string PLC210Grade 
        {
            get
            {
                return pLC210Grade;
            }
            set
            {
                pLC210Grade = value;
            }
        }

        public string PLC220Term 
        {
            get
            {
                return pLC220Term;
            }
            set
            {
                pLC220Term = value;
            }
        }

        public string PLC220Grade 
        {
            get
            {
                return pLC220Grade;
            }
            set
            {
                pLC220Grade = value;
            }
        }

        public string PLC230Term 
        {
            get
            {
                return pLC230Term;
            }
            set
            {
                pLC230Term = value;
            }
        }

        public string PLC230Grade 
        {
            get
            {
                return pLC230Grade;
            }
            set
            {
                pLC230Grade = value;
            }
        }

        public string IND105Term 
        {
            get
            {
                return iND105Term;
            }
            set
            {
                iND105Term = value;
            }
        }

        public string IND105Grade 
        {
            get
            {
                return iND105Grade;
            }
            set
            {
                iND105Grade = value;
            }
        }

        public string IND100Term 
        {
            get
            {
                return iND100Term;
            }
            set
            {
                iND100Term = value;
            }
        }

        public string IND100Grade 
        {
            get
            {
                return iND100Grade;
            }
            set
            {
                iND100Grade = value;
            }
        }

        public string CPT3Term 
        {
            get
            {
                return cPT3Term;
            }
            set
            {
                cPT3Term = value;
            }
        }

        public string CPT3Grade 
        {
            get
            {
                return cPT3Grade;
            }
            set
            {
                cPT3Grade = value;
            }
        }

        public string CPT4Term 
        {
            get
            {
                return cPT4Term;
            }
            set
            {
                cPT4Term = value;
            }
        }

        public string CPT4Grade 
        {
            get
            {
                return cPT4Grade;
            }
            set
            {
                cPT4Grade = value;
            }
        }

        public string RetentionStatus 
        {
            get
            {
                return retentionStatus;
            }
            set
            {
                retentionStatus = value;
            }
        }

        public string CompletionStatus 
        {
            get
            {
                return completionStatus;
            }
            set
            {
                completionStatus = value;
            }
        }

        public string ExitReason 
        {
            get
            {
                return exitReason;
            }
            set
            {
                exitReason = value;
            }
        }

        public string IAMCert 
        {
            get
            {
                return iAMCert;
            }
            set
            {
                iAMCert = value;
            }
        }

        public string PLCCert 
        {
            get
            {
                return pLCCert;
            }
            set
            {
                pLCCert = value;
            }
        }

        public string IECert 
        {
            get
            {
                return iECert;
            }
            set
            {
                iECert = value;
            }
        }

        public string IMCert 
        {
            get
            {
                return iMCert;
            }
            set
            {
                iMCert = value;
            }
        }

        public string IndustryCredentials 
        {
            get
            {
                return industryCredentials;
            }
            set
            {
                industryCredentials = value;
            }
        }

        public string CCAccess 
        {
            get
            {
                return cCAccess;
            }
            set
            {
                cCAccess = value;
            }
        }

        public string CCContacts 
        {
            get
            {
                return cCContacts;
            }
            set
            {
                cCContacts = value;
            }
        }

        public string WageAtPrgmStart 
        {
            get
            {
                return wageAtPrgmStart;
            }
            set
            {
                wageAtPrgmStart = value;
            }
        }

        public string WageDuringProgram 
        {
            get
            {
                return wageDuringProgram;
            }
            set
            {
                wageDuringProgram = value;
            }
        }

        public string WageAfterProgram 
        {
            get
            {
                return wageAfterProgram;
            }
            set
            {
                wageAfterProgram = value;
            }
        }

        public string WageIncrease 
        {
            get
            {
                return wageIncrease;
            }
            set
            {
                wageIncrease = value;
            }
        }

        public string ExitDate 
        {
            get
            {
                return exitDate;
            }
            set
            {
                exitDate = value;
            }
        }
        #endregion

        /// <summary>
        /// Set to the day before the endDate passed to GenerateWSReport, because enrollment must
        /// fall strictly before endDate.
        /// </summary>
        public string ReportEndDate { get => reportEndDate; set => reportEndDate = value; }

        private void Save()
        {
            string query = "INSERT INTO SelneRenReport ([Unique Identifier],[Enrollment Date],[Campus],[Age],[Gender]";
            query += ",[First Generation College Student],[Employment status at start],[Program of study]";
            query += ",[Estimated graduation date],[Start date],[Prior credits]";
            query += ",[Total TAACCCT Credits],[GPA],[TaaccctGPA],[CIS195Term],[CIS195Grade],[CIS195aTerm],[CIS195aGrade]";
            query += ",[IND120Term],[IND120Grade],[IND121Term],[IND121Grade],[IND122Term],[IND122Grade],[IND131Term]";
            query += ",[IND131Grade],[IND132Term],[IND132Grade],[IND134Term],[IND134Grade],[IND140Term],[IND140Grade]";
            query += ",[IND223Term],[IND223Grade],[IND232Term],[IND232Grade],[PLC200Term],[PLC200Grade],[PLC210Term]";
            query += ",[PLC210Grade],[PLC220Term],[PLC220Grade],[PLC230Term],[PLC230Grade],[IND105Term],[IND105Grade]";
            query += ",[IND100Term],[IND100Grade],[CPT3Term],[CPT3Grade],[CPT4Term],[CPT4Grade],[Retention status]";
            query += ",[Completion status],[ExitReason],[IAMCert],[PLCCert],[IECert],[IMCert],[IndustryCredentials],[Access to career coach]";
            query += ",[Number of Career Coach Contacts],[WageAtPrgmStart],[WageDuringProgram],[WageAfterProgram],[WageIncrease]";
            query += ",[ExitDate],[ReportEndDate])";

            // The order here mirrors the column list above. For example, the third column,
            // [Campus], receives values[2], which is bound as @p2.
            string[] values =
            {
                UniqueIdentifier, EnrollmentDate, Campus,
                Age, Gender, FirstGenStudent, EmpStatusAtStart, ProgramOfStudy,
                EstGradDate, StartDate, PriorCredits, TaaccctCredits,
                GPA, TaaccctGPA, CIS195Term, CIS195Grade, CIS195aTerm, CIS195aGrade,
                IND120Term, IND120Grade, IND121Term, IND121Grade, IND122Term, IND122Grade,
                IND131Term, IND131Grade, IND132Term, IND132Grade, IND134Term, IND134Grade,
                IND140Term, IND140Grade, IND223Term, IND223Grade, IND232Term, IND232Grade,
                PLC200Term, PLC200Grade, PLC210Term, PLC210Grade, PLC220Term, PLC220Grade,
                PLC230Term, PLC230Grade, IND105Term, IND105Grade, IND100Term, IND100Grade,
                CPT3Term, CPT3Grade, CPT4Term, CPT4Grade, RetentionStatus, CompletionStatus, ExitReason,
                IAMCert, PLCCert, IECert, IMCert, IndustryCredentials, CCAccess, CCContacts,
                WageAtPrgmStart, WageDuringProgram, WageAfterProgram, WageIncrease, ExitDate,
                ReportEndDate
            };

            // The column list already ends with ")", so "VALUES" can follow with no space and the
            // SQL still parses.
            query += "VALUES (";
            for (int i = 0; i < values.Length; i++)
            {
                // Builds the placeholder list from the array length. For three values the result
                // is "VALUES (@p0,@p1,@p2)".
                query += (i == 0 ? "@p" : ",@p") + i;
            }
            query += ")";

            try
            {
                int numberAffected;
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Null fields are sent as empty strings, so every parameter carries a
                        // value. SqlClient does not send a parameter whose Value is a C# null, and
                        // the insert would then fail for that column.
                        cmd.Parameters.AddWithValue("@p" + i, values[i] ?? "");
                    }
                    conn.Open();
                    numberAffected = cmd.ExecuteNonQuery();
                }
                // A row count other than one is only logged at Debug level. Neither this case nor
                // an exception is reported to the caller, which still returns the record from
                // GenerateWSReport.
                if (numberAffected != 1)
                    log.Debug(UniqueIdentifier + " was not added to the SelneRenReport");
            }
            catch (Exception exc)
            {
                log.Error(UniqueIdentifier + " was not added to the SelneRenReport", exc);
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null on an exception, which is logged
        /// here. A query that finds no row also gives null. A SQL NULL comes back as DBNull.Value,
        /// whose ToString is empty, and the callers rely on that.
        /// </summary>
        private static object ExecuteScalarWithParameters(string query, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    // Each caller builds new SqlParameter objects for every call, because a
                    // parameter that already belongs to one command's collection cannot be added
                    // to another.
                    cmd.Parameters.AddRange(parameters);
                    conn.Open();
                    return cmd.ExecuteScalar();
                }
            }
            catch (Exception exc)
            {
                log.Error("Error executing query ", exc);
                return null;
            }
        }

        /// <summary>
        /// endDate is an exclusive upper bound: only enrollments strictly earlier than it are
        /// reported. The returned list holds every record built in this run, whether or not its
        /// insert succeeded.
        /// </summary>
        internal static List<SelneRenReport> GenerateWSReport(DateTime endDate)
        {
            List<SelneRenReport> lstSelneRenReport = null;
            // TRUNCATE reports -1 rows affected through ExecuteNonQuery, so the result is normally
            // false even on success. It is not consulted.
            ClearSelneRenReportTable();
            lstSelneRenReport = AddParticipantsToReport(endDate);

            // The Add* methods set separate groups of fields, so their order does not change any
            // value. Order matters only on failure: an exception stops the remaining calls for
            // that record, leaving their fields empty.
            foreach (SelneRenReport wsr in lstSelneRenReport)
            {
                try
                {
                    AddCaseManagerToReport(wsr);
                    AddCaseLogToReport(wsr, endDate);
                    AddCredentialToReport(wsr, endDate);
                    AddEmploymentToReport(wsr, endDate);
                    AddParticipationToReport(wsr, endDate);
                    AddTranscriptToReport(wsr, endDate);
                    AddVSIToReport(wsr);
                }
                catch (Exception exc)
                {
                    log.Error("Adding participant info to Mirabex State report. ", exc);
                }
                // Runs outside the try block, so a record is inserted even when its enrichment
                // failed part way. Save catches and logs its own errors, so one failed insert does
                // not stop the loop.
                wsr.Save();
            }
            return lstSelneRenReport;
        }

        /// <summary>
        /// Turns the applicant list into report records, filling only identity, enrollment, campus,
        /// age, program, start, graduation and report-end fields. An applicant that throws is
        /// logged and left out, because it is added to the list only as the last step.
        /// </summary>
        private static List<SelneRenReport> AddParticipantsToReport(DateTime endDate)
        {
            List<Applicant> lstApplicantTemp = Applicant.GetApplicants();
            List<SelneRenReport> lstWSReport = new List<SelneRenReport>();
            SelneRenReport wsr;

            foreach (Applicant app in lstApplicantTemp)
            {
                try
                {
                    // Ticks > 0 rules out an unset (default) DateTime. The length check guarantees
                    // that Substring(3) yields exactly six characters. Every other applicant goes
                    // to the else branch.
                    if (app.EnrollmentDate.Ticks > 0 && app.EnrollmentDate.Ticks < endDate.Ticks && app.ApplicantId.Length == 9)
                    {
                        wsr = new SelneRenReport();
                        // For example, ApplicantId "N00123456" becomes UniqueIdentifier "123456".
                        wsr.UniqueIdentifier = app.ApplicantId.Substring(3);
                        // "M/d/yyyy" writes month and day without leading zeros. The "/" is the
                        // current culture's date separator.
                        wsr.EnrollmentDate = app.EnrollmentDate.ToString("M/d/yyyy");
                        wsr.Campus = app.TrainingLocation;
                        // Age in completed years at endDate. For example, 10,000 days becomes
                        // (10000+1)/365.25 = 27.38, which prints "27", and 27.6 prints "27" too.
                        wsr.Age = Math.Floor(((endDate - app.DateOfBirth).TotalDays+1) / 365.25).ToString("F0");

                        // The query returns the first row's value when an applicant has several
                        // course-of-study rows. A missing row gives null, and a NULL column gives
                        // DBNull, whose empty text fails the "AS" test.
                        var calvevanGrad = ExecuteScalarWithParameters("SELECT calvevanGrad FROM applicantCourseOfStudy WHERE applicantId = @aid;", new SqlParameter("@aid", app.ApplicantId));
                        // A program is flagged as associate level when the calvevanGrad value
                        // contains "AS" anywhere in the text.
                        if (calvevanGrad != null && calvevanGrad.ToString().Contains("AS"))
                        {
                            wsr.ProgramOfStudy = "Assoc-" + app.CourseOfStudy;
                        }
                        else
                        {
                            wsr.ProgramOfStudy = app.CourseOfStudy;
                        }

                        // A result with zero Ticks is treated as "no start term", and StartDate is
                        // written as an empty string instead of a default date.
                        DateTime dt = app.FirstTerm.CollegeTermToDate();
                        if (dt.Ticks > 0)
                            wsr.StartDate = dt.ToString("M/d/yyyy");
                        else
                            wsr.StartDate = "";

                        wsr.EstGradDate = app.EstGraduation.Ticks > 0 ? app.EstGraduation.ToString("M/d/yyyy") : "";
                        wsr.ReportEndDate = endDate.AddDays(-1).ToString("M/d/yyyy");

                        lstWSReport.Add(wsr);
                    }
                    else
                    {
                        // This message is logged for any failed condition, including a wrong id
                        // length, yet it shows only the enrollment date.
                        log.Info(app.ApplicantId + " is being skipped. Enrollment date was " + app.EnrollmentDate.ToShortDateString());
                    }
                }
                catch (Exception exc)
                {
                    log.Error("Adding participant to Mirabex State report. ", exc);
                }
            }
            return lstWSReport;
        }

        /// <summary>
        /// Fills CCAccess and CCContacts from the coach-contact count up to endDate.
        /// </summary>
        private static void AddCaseLogToReport(SelneRenReport wsr, DateTime endDate)
        {

            string aid;
            // Ids whose suffix begins with "0" are looked up as the last six characters of a
            // nine-character ApplicantId. All other ids are rebuilt by prefixing "N00". If nothing
            // is found, aid becomes empty, and the later lookups run with an empty id. This same
            // block is repeated in every Add*ToReport method.
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                // Each "_" in LIKE matches any single character, so this matches any id of three
                // characters followed by the six-character suffix. If several ids match,
                // ExecuteScalar returns the first row found.
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                // For example, UniqueIdentifier "123456" rebuilds to "N00123456". This matches the
                // nine-character ids that produced it only when they began with "N00".
                aid = "N00" + wsr.UniqueIdentifier;
            }

            // A count of zero yields CCAccess "No" and CCContacts "0". Any positive count, such as
            // 3, yields "Yes" and "3".
            int numOfContacts = CaseLog.GetCoachContacts(aid, endDate);
            wsr.CCAccess = (numOfContacts > 0) ? "Yes" : "No";
            wsr.CCContacts = numOfContacts.ToString("F0");

        }

        /// <summary>
        /// Fills the first-generation, employment-at-start, prior-credit and prior-GPA fields from
        /// the applicant's case-manager record.
        /// </summary>
        private static void AddCaseManagerToReport(SelneRenReport wsr)
        {

            string aid;
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                aid = "N00" + wsr.UniqueIdentifier;
            }

            ApplicantCaseManager manager = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId(aid);
            // The lookup above runs even for an empty aid. Fields are set only when aid is not
            // blank and a manager was returned; otherwise they stay null and are inserted as empty
            // strings.
            if (!string.IsNullOrWhiteSpace(aid) && manager != null)
            {
                wsr.FirstGenStudent = manager.FirstGenStudent ? "Yes" : "No";
                // Incumbent values below 2 map to "Employed", and all others, including larger or
                // unexpected values, map to "Unemployed".
                wsr.EmpStatusAtStart = (manager.Incumbent < 2) ? "Employed" : "Unemployed";
                // "F1" always shows one decimal: 12 prints "12.0" and 12.46 prints "12.5".
                wsr.PriorCredits = manager.TotalCreditHoursCompleted.ToString("F1");
                Double dblTemp;
                // The TryParse result is ignored. Text that does not parse leaves dblTemp at 0 and
                // prints "0.00", while "3.456" prints "3.46".
                Double.TryParse(manager.PriorGPA, out dblTemp);
                wsr.GPA = dblTemp.ToString("F2");
            }

        }

        /// <summary>
        /// Fills the four certificate dates and the industry-credential text from the credential
        /// record found before endDate.
        /// </summary>
        private static void AddCredentialToReport(SelneRenReport wsr, DateTime endDate)
        {

            string aid;
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                aid = "N00" + wsr.UniqueIdentifier;
            }

            ApplicantCredentialWS credential = ApplicantCredentialWS.GetApplicantCredentialByApplicantIdBefore(aid, endDate);
            // A non-null ApplicantId on the returned object is the sign that a credential record
            // exists. Otherwise all certificate fields stay unset.
            if (credential.ApplicantId != null)
            {
                // An unset date (zero Ticks) becomes an empty string, so unearned certificates
                // show as blank, not as a default date.
                wsr.IAMCert = credential.IAM.Ticks > 0 ? credential.IAM.ToString("M/d/yyyy") : "";
                wsr.PLCCert = credential.PLC.Ticks > 0 ? credential.PLC.ToString("M/d/yyyy") : "";
                wsr.IECert = credential.IE.Ticks > 0 ? credential.IE.ToString("M/d/yyyy") : "";
                wsr.IMCert = credential.IM.Ticks > 0 ? credential.IM.ToString("M/d/yyyy") : "";

                // Only the comma is replaced. "A,B" becomes "A +B", and "A, B" becomes "A + B".
                string creds = credential.Credentials.Replace(",", " +");
                wsr.IndustryCredentials = creds;

            }

        }

        /// <summary>
        /// Fills WageIncrease from the first employment-retention entry and places one wage from
        /// the applicant's first work-history row into one of three wage columns.
        /// </summary>
        private static void AddEmploymentToReport(SelneRenReport wsr, DateTime endDate)
        {

            string aid;
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                aid = "N00" + wsr.UniqueIdentifier;
            }

            List<EmploymentRetention> lstEmploymentRetention = EmploymentRetention.GetEmploymentRetentionByApplicantId(aid, endDate);
            if (lstEmploymentRetention != null)
            {
                // Only the first entry is read. A set AdvancedPosition date gives "Yes", and an
                // unset one gives "No".
                EmploymentRetention emp = lstEmploymentRetention[0];
                wsr.WageIncrease = emp.AdvancedPosition.Ticks > 0 ? "Yes" : "No";
            }

            string query = "EXEC GetWorkHistoryByAppId " + aid;

            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(query, conn) { CommandType = System.Data.CommandType.StoredProcedure };
            // This replaces the EXEC text given to the constructor. With
            // CommandType.StoredProcedure, the procedure is called by name, and aid is passed only
            // as the @aid parameter.
            cmd.CommandText = "GetWorkHistoryByAppId";
            cmd.Parameters.Add(new SqlParameter("@aid", aid));

            try
            {
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first row returned is used; any later rows are ignored. With no
                    // row, the three wage fields stay null and Save writes them as empty strings.
                    if (reader.Read())
                    {
                        // The reader columns are read by ordinal, so the procedure's result
                        // columns must stay in this order: two dates, the wage, then a third date,
                        // after the unused column 0.
                        DateTime d1 = reader.SafeGetDateTime(1);
                        DateTime d2 = reader.SafeGetDateTime(2);
                        double wage = reader.SafeGetDouble(3);
                        DateTime d3 = reader.SafeGetDateTime(4);

                        wsr.WageAtPrgmStart = "";
                        wsr.WageDuringProgram = "";
                        wsr.WageAfterProgram = "";

                        // When the d2 date is unset (zero Ticks), all three wage fields stay
                        // empty. Otherwise exactly one of them receives the wage, formatted with
                        // two decimals.
                        if (d2.Ticks >= 1)
                        {
                            // If d1 is later than d2, the wage is the start wage. Otherwise, if d3
                            // is earlier than d2, it is the after-program wage, which includes an
                            // unset d3, since zero Ticks is earlier than any set d2. Otherwise it
                            // is the during-program wage.
                            if (d1.CompareTo(d2) > 0)
                            {
                                wsr.WageAtPrgmStart = wage.ToString("F2");
                            }
                            else if (d3.CompareTo(d2) < 0)
                            {
                                wsr.WageAfterProgram = wage.ToString("F2");
                            }
                            else
                            {
                                wsr.WageDuringProgram = wage.ToString("F2");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("Error getting work history ", e);
            }
            finally
            {
                // The connection is closed here because it is not in a using block. The reader is
                // already disposed by its own using block.
                if (conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Fills the retention, exit date, exit reason and completion fields from the
        /// program-participation record and the applicant's credentials.
        /// </summary>
        private static void AddParticipationToReport(SelneRenReport wsr, DateTime endDate)
        {

            string aid;
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                aid = "N00" + wsr.UniqueIdentifier;
            }

            ProgramParticipation prog = ProgramParticipation.GetProgramParticipationByApplicantId(aid, endDate);

            if (prog != null)
            {
                // Retention is "Yes" when either the exit date or the exit reason is missing. An
                // exit date is printed only when both are present, so these two fields always
                // agree.
                wsr.RetentionStatus = (prog.ExitDate.Ticks == 0 || prog.ExitReasonId == 0) ? "Yes" : "No";
                wsr.ExitDate = (prog.ExitDate.Ticks > 0 && prog.ExitReasonId != 0) ? prog.ExitDate.ToString("M/d/yyyy") : "";

                // The reason description is looked up even when ExitReasonId is 0. Whatever that
                // lookup returns is stored as ExitReason.
                string exitReason = Utility.ExecuteScalarString("SELECT ExitReasonDescription FROM ExitReasonLookUp WHERE ExitReasonId = " + prog.ExitReasonId);
                wsr.ExitReason = exitReason;
            }

            wsr.CompletionStatus = "No";
            // Finds the earliest credential attained strictly after the applicant's enrollment
            // date. With no such credential, or no Applicant row for aid (as with an empty aid),
            // MIN returns NULL, which arrives as DBNull.
            var tempObj = ExecuteScalarWithParameters("SELECT MIN(DateAttained) FROM ApplicantCredential WHERE ApplicantId = @aid AND DateAttained > (SELECT EnrollmentDate FROM Applicant WHERE ApplicantId = @aid)", new SqlParameter("@aid", aid));
            DateTime da;

            // DBNull's text is empty, so TryParse fails and control falls to the exit-based test.
            // Any parsable date marks completion "Yes".
            if (tempObj != null && DateTime.TryParse(tempObj.ToString(), out da))
            {
                wsr.CompletionStatus = "Yes";
            }
            else
            {
                // Without a qualifying credential, completion is "Yes" only for a participation
                // record that has both an exit date and a positive exit reason.
                wsr.CompletionStatus = (prog != null && prog.ExitDate.Ticks > 0 && prog.ExitReasonId > 0) ?  "Yes" : "No";
            }

        }

        /// <summary>
        /// Writes term and grade for each listed course and computes total credits and a
        /// credit-weighted GPA from graded transcript rows up to endDate.
        /// </summary>
        private static void AddTranscriptToReport(SelneRenReport wsr, DateTime endDate)
        {

            string aid;
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                aid = "N00" + wsr.UniqueIdentifier;
            }

            List<ApplicantTranscript> lstAT = ApplicantTranscript.GetApplicantTranscriptByApplicantId(aid, endDate);

            Double taaccctCred = 0;
            Double taaccctGPA = 0;

            foreach (ApplicantTranscript tx in lstAT)
            {
                CourseGradeLookUp cglt = CourseGradeLookUp.GetCourseGradeLookUpByGradeId(tx.GradeId);
                // The course is looked up by the first six characters of CoursesId. A CoursesId
                // shorter than six characters makes Substring throw, and the caller's catch then
                // ends this record's remaining lookups.
                CoursesLookUp cclt = CoursesLookUp.GetCourseLookUpByCourseId(tx.CoursesId.Substring(0, 6));
                // The transcript row's TermId is overwritten with the converted term before the
                // switch stores it in the term columns.
                tx.TermId = ApplicantTranscript.GetTermFromTermId(tx.TermId);

               // Courses not listed here still count toward credits and GPA below. If a course
               // appears more than once, the last transcript row wins. CIS195a is told apart from
               // CIS195 by its seventh character.
               switch (tx.CoursesId.StartsWith("CIS195a") ? "CIS195a" : cclt.Course)
                {
                    case "CIS195a":
                        wsr.CIS195aTerm = tx.TermId;
                        wsr.CIS195aGrade = cglt.GradeDescription;
                        break;
                    case "CIS195":
                        wsr.CIS195Term = tx.TermId;
                        wsr.CIS195Grade = cglt.GradeDescription;
                        break;
                    case "IND120":
                        wsr.IND120Term = tx.TermId;
                        wsr.IND120Grade = cglt.GradeDescription;
                        break;
                    case "IND121":
                        wsr.IND121Term = tx.TermId;
                        wsr.IND121Grade = cglt.GradeDescription;
                        break;
                    case "IND122":
                        wsr.IND122Term = tx.TermId;
                        wsr.IND122Grade = cglt.GradeDescription;
                        break;
                    case "IND131":
                        wsr.IND131Term = tx.TermId;
                        wsr.IND131Grade = cglt.GradeDescription;
                        break;
                    case "IND132":
                        wsr.IND132Term = tx.TermId;
                        wsr.IND132Grade = cglt.GradeDescription;
                        break;
                    case "IND134":
                        wsr.IND134Term = tx.TermId;
                        wsr.IND134Grade = cglt.GradeDescription;
                        break;
                    case "IND140":
                        wsr.IND140Term = tx.TermId;
                        wsr.IND140Grade = cglt.GradeDescription;
                        break;
                    case "IND223":
                        wsr.IND223Term = tx.TermId;
                        wsr.IND223Grade = cglt.GradeDescription;
                        break;
                    case "IND232":
                        wsr.IND232Term = tx.TermId;
                        wsr.IND232Grade = cglt.GradeDescription;
                        break;
                    case "PLC200":
                        wsr.PLC200Term = tx.TermId;
                        wsr.PLC200Grade = cglt.GradeDescription;
                        break;
                    case "PLC210":
                        wsr.PLC210Term = tx.TermId;
                        wsr.PLC210Grade = cglt.GradeDescription;
                        break;
                    case "PLC220":
                        wsr.PLC220Term = tx.TermId;
                        wsr.PLC220Grade = cglt.GradeDescription;
                        break;
                    case "PLC230":
                        wsr.PLC230Term = tx.TermId;
                        wsr.PLC230Grade = cglt.GradeDescription;
                        break;
                    case "IND105":
                        wsr.IND105Term = tx.TermId;
                        wsr.IND105Grade = cglt.GradeDescription;
                        break;
                    case "IND100":
                        wsr.IND100Term = tx.TermId;
                        wsr.IND100Grade = cglt.GradeDescription;
                        break;
                    case "CPT3":
                        wsr.CPT3Term = tx.TermId;
                        wsr.CPT3Grade = cglt.GradeDescription;
                        break;
                    case "CPT4":
                        wsr.CPT4Term = tx.TermId;
                        wsr.CPT4Grade = cglt.GradeDescription;
                        break;
                }

                // Only rows with a known grade and a positive grade-point value count. Zero-point
                // grades are left out of both sums, so they do not lower the GPA.
                if (cglt.CourseGradeId > 0)
                {
                    if (cglt.GradePointValue > 0)
                    {
                        taaccctCred += cclt.CreditHours;
                        taaccctGPA += cglt.GradePointValue * cclt.CreditHours;
                    }
                }
            }

            // Example: 3 credits at 4.0 and 4 credits at 2.0 give 7 credits and 12 + 8 = 20
            // points, printed as "7" and 20/7 = "2.86". With no counted rows, both fields stay
            // empty. "F0" rounds fractional credit totals.
            if (taaccctCred > 0)
            {
                wsr.TaaccctCredits = taaccctCred.ToString("F0");
                wsr.TaaccctGPA = (taaccctGPA / taaccctCred).ToString("F2");
            }
        }

        /// <summary>
        /// Sets Gender from the gender description of the applicant's VSI record. When no record is
        /// found, Gender stays empty.
        /// </summary>
        private static void AddVSIToReport(SelneRenReport wsr)
        {

            string aid;
            if (wsr.UniqueIdentifier.StartsWith("0"))
            {
                var tempaid = ExecuteScalarWithParameters("SELECT ApplicantId FROM Applicant WHERE ApplicantId LIKE '___' + @uid", new SqlParameter("@uid", wsr.UniqueIdentifier));
                aid = (tempaid == null) ? "" : tempaid.ToString();
            }
            else
            {
                aid = "N00" + wsr.UniqueIdentifier;
            }

            VSI vsi = VSI.GetVSIByApplicantId(aid);
            if(vsi != null)
            {
                wsr.Gender = VSI.GetGenderDesc(vsi.GenderId);
            }

        }

        /// <summary>
        /// Runs before any record is built, so after a run the table holds only that run's rows.
        /// </summary>
        private static bool ClearSelneRenReportTable()
        {
            string query = "TRUNCATE TABLE SelneRenReport";
            int numberAffected = Utility.ExecuteNonQuery(query);
            return numberAffected == 1;
        }
    }
}
