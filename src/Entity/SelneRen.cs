/*
 * Builds one comma-separated report line per student. ReadAndUpdateFileData fills the properties
 * from several sources: applicant and case-manager lookups, two scalar SQL queries, the
 * transcript, tracked classes and employment retention, plus columns 52 to 58 of the current
 * reader row. AddRecordToOutput then writes them out in a fixed column order. ApplicantId must be
 * set before reading, because every lookup is keyed on it. A DateTime with zero ticks stands for
 * "no date" and is written as an empty field.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;
using log4net;

namespace dravavio.Entity
{
    public class SelneRen
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //STUDENT DATA
        private string applicantId;
        public string UniqueIdentifier
        {
            // Yields the last six characters of the id, so "N00123456" gives "123456". An id of
            // six or fewer characters is returned as is, and a null id gives "".
            get { return this.applicantId == null ? "" : this.applicantId.Length > 6 ? applicantId.Substring(applicantId.Length - 6, 6) : applicantId; }
            // Only six-character values are stored, with "N00" prepended to form a nine-character
            // id. Any other length leaves the current id unchanged.
            set { if (value.Length == 6) this.applicantId = "N00" + value; }
        }
        public string ApplicantId
        {
            get { return this.applicantId; }
            set { this.applicantId = value; }
        }

        


        public DateTime EnrollmentDate { get; set; }
        public string TrainingLocation { get; set; }
        public DateTime DateOfBirth { get; set; }
        public int GenderId { get; set; }
        public bool FirstGenStudent { get; set; }
        public int Incumbent { get; set; }
        public string CourseOfStudy { get; set; }
        public DateTime EstGraduation { get; set; }
        public DateTime FirstClasses { get; set; }
        public double TotalCreditHoursCompleted { get; set; }
        public double TaaccctTotalCreditHoursCompleted { get; set; }
        public double PriorGPA { get; set; }
        public double GpaInTaaccct { get; set; }
        public ParticipantTrackingClasses Classes { get; set; }

        public int RetentionStatusId { get; set; }
        public int CompletionStatusId { get; set; }

        public ApplicantCredentialWS Credentials { get; set; }

        /// <summary>
        /// Hard-coded to true, so the report column always reads "Yes".
        /// </summary>
        public bool CareerCoachAccess { get { return true; } }// "Yes", "No"
        public int CareerCoachContacts { get; set; }
        public double HourlySalary { get; set; }
        public bool AdvancedPosition { get; set; }
        public DateTime ExitDate { get; set; }

        /// <summary>
        /// Creates both objects so AddRecordToOutput can read Classes and Credentials even if
        /// ReadAndUpdateFileData was never called.
        /// </summary>
        public SelneRen()
        {
            this.Classes = new ParticipantTrackingClasses();
            this.Credentials = new ApplicantCredentialWS();
        }

        /// <summary>
        /// The reader must be positioned on a row that has at least 59 columns, because fields 52
        /// to 58 are read by position. TableImport decides whether the class lookup is given the
        /// applicant id.
        /// </summary>
        internal void ReadAndUpdateFileData(DataTableReader reader, DateTime reportDate, bool TableImport = false)
        {
            Applicant ap = Applicant.GetApplicantByApplicantId(this.ApplicantId);
            this.EnrollmentDate = ap.EnrollmentDate;
            this.TrainingLocation = ap.TrainingLocation;
            this.DateOfBirth = ap.DateOfBirth;
            this.CourseOfStudy = ap.CourseOfStudy;
            this.EstGraduation = ap.EstGraduation;
            this.FirstClasses = ap.FirstClasses;
            ApplicantCaseManager cm = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId(this.ApplicantId);
            this.FirstGenStudent = cm.FirstGenStudent;
            this.Incumbent = cm.Incumbent;
            this.TotalCreditHoursCompleted = cm.TotalCreditHoursCompleted;
            double pgpa;
            // If the stored prior GPA does not parse, pgpa stays 0 and PriorGPA becomes 0.
            double.TryParse(cm.PriorGPA, out pgpa);
            this.PriorGPA = pgpa;

            // Doubles any apostrophe so the id can sit inside the single-quoted SQL literals
            // below.
            string safeId = this.ApplicantId == null ? null : this.ApplicantId.Replace("'", "''");
            string sql = "SELECT GenderId FROM VSI WHERE ApplicantID = '" + safeId + "';";
            object obj = Utility.ExecuteScalar(sql);
            int gnd = 0;
            // If there is no VSI row or the value is not numeric, the gender id is left at 0.
            if (obj != null) int.TryParse(obj.ToString(), out gnd);
            this.GenderId = gnd;

            double creditHours = ApplicantTranscript.GetCreditHoursByApplicantId(this.ApplicantId);
            // Guards against dividing by zero. With no credit hours, GpaInTaaccct keeps its
            // earlier value, which is 0 on a new object. For example, 45 credits over 15 hours
            // gives 3.0.
            if (creditHours > 0)
            {
                double credits = ApplicantTranscript.GetCreditsByApplicantId(this.ApplicantId);
                this.GpaInTaaccct = credits / creditHours;
            }

            ParticipantTrackingClasses tc = new ParticipantTrackingClasses();
            // The applicant id is copied into the class tracker only when TableImport is true.
            if(TableImport) tc.ApplicantId = this.ApplicantId;
            tc.GetFromDatabase();
            this.Classes = tc;

            sql = "SELECT ExitDate FROM ProgramParticipation WHERE ApplicantID = '" + safeId + "';";
            obj = Utility.ExecuteScalar(sql);
            DateTime ed = new DateTime();
            // A missing or unparsable exit date leaves the default DateTime, which
            // AddRecordToOutput prints as blank.
            if (obj != null) DateTime.TryParse(obj.ToString(), out ed);
            this.ExitDate = ed;

            // Null fields default to -1, and AddRecordToOutput prints any status below 1 as an
            // empty field.
            this.RetentionStatusId = reader.SafeGetInt32(52, -1); // SELECT RetentionStatusId 
            this.CompletionStatusId = reader.SafeGetInt32(53, -1);// SELECT CompletionStatusId 
            // Replaces any earlier credential object, so nothing from a previous row carries over.
            this.Credentials = new ApplicantCredentialWS();
            this.Credentials.IAM = reader.SafeGetDateTime(54, new DateTime()); // SELECT [IAMCredentialDate]
            this.Credentials.PLC = reader.SafeGetDateTime(55, new DateTime());// ,[PlcCredentialDate]
            this.Credentials.IE = reader.SafeGetDateTime(56, new DateTime());// ,[IeCredentialDate]
            this.Credentials.IM = reader.SafeGetDateTime(57, new DateTime());// ,[ImCredentialDate]
            this.Credentials.Credentials = reader.SafeGetString(58, "", true);// ,[OtherCredential]

            // Counts coach contacts up to the current moment, not up to reportDate.
            this.CareerCoachContacts = CaseLog.GetCoachContacts(this.ApplicantId, DateTime.Now);
            EmploymentRetention er = new EmploymentRetention();
            er.GetByApplicantId(this.ApplicantId);
            this.HourlySalary = er.HourlySalary;
            DateTime dt = er.AdvancedPosition;
            // A non-default advanced-position date means the student advanced.
            this.AdvancedPosition = dt.Ticks > 0;
        }

        /// <summary>
        /// Every field is followed by a comma except the last, which ends the line with "\n". The
        /// columns line up with a fixed header order, so adding or removing a field shifts every
        /// later column.
        /// </summary>
        internal char[] AddRecordToOutput()
        {
            string line = "";
            line += this.UniqueIdentifier + ",";
            line += (this.EnrollmentDate.Ticks > 0 ? this.EnrollmentDate.ToShortDateString() : "") + ",";
            line += this.TrainingLocation + ",";
            // Age is whole years, truncated by the int cast: 3652 days / 365.25 = 9.998, which
            // gives 9. An age of 0 or less prints as blank.
            TimeSpan ts = DateTime.Today.Subtract(this.DateOfBirth);
            int age = (int)(ts.Days / 365.25);
            line += (age > 0 ? age.ToString("F0") : "") + ",";
            line += VSI.GetGenderDesc(this.GenderId) + ",";
            line += (this.FirstGenStudent ? "Yes" : "No") + ",";
            // Incumbent values 0 or 1 print "Yes"; 2 or higher print "No".
            line += (this.Incumbent < 2 ? "Yes" : "No") + ",";
            line += this.CourseOfStudy + ",";
            line += (this.EstGraduation.Ticks > 0 ? this.EstGraduation.ToShortDateString() : "") + ",";
            line += (this.FirstClasses.Ticks > 0 ? this.FirstClasses.ToShortDateString() : "") + ",";
            // F0 rounds to whole hours. TaaccctTotalCreditHoursCompleted is not assigned in
            // ReadAndUpdateFileData, so it prints 0 unless it is set elsewhere.
            line += this.TotalCreditHoursCompleted.ToString("F0") + ",";
            line += this.TaaccctTotalCreditHoursCompleted.ToString("F0") + ",";
            line += this.PriorGPA.ToString("F2") + ",";
            line += this.GpaInTaaccct.ToString("F2") + ",";
            
            line += this.Classes.CIS195TermId + ",";
            line += this.Classes.CIS195GradeId + ",";
            // Two empty fields keep the column positions between the CIS195 and IND120 pairs.
            line += ",";
            line += ",";
            line += this.Classes.IND120TermId + ",";
            line += this.Classes.IND120GradeId + ",";
            line += this.Classes.IND121TermId + ",";
            line += this.Classes.IND121GradeId + ",";
            line += this.Classes.IND122TermId + ",";
            line += this.Classes.IND122GradeId + ",";
            line += this.Classes.IND131TermId + ",";
            line += this.Classes.IND131GradeId + ",";
            line += this.Classes.IND132TermId + ",";
            line += this.Classes.IND132GradeId + ",";
            line += this.Classes.IND134TermId + ",";
            line += this.Classes.IND134GradeId + ",";
            line += this.Classes.IND140TermId + ",";
            line += this.Classes.IND140GradeId + ",";
            line += this.Classes.IND223TermId + ",";
            line += this.Classes.IND223GradeId + ",";
            line += this.Classes.IND232TermId + ",";
            line += this.Classes.IND232GradeId + ",";
            line += this.Classes.PLC200TermId + ",";
            line += this.Classes.PLC200GradeId + ",";
            line += this.Classes.PLC210TermId + ",";
            line += this.Classes.PLC210GradeId + ",";
            line += this.Classes.PLC220TermId + ",";
            line += this.Classes.PLC220GradeId + ",";
            line += this.Classes.PLC230TermId + ",";
            line += this.Classes.PLC230GradeId + ",";
            line += this.Classes.IND105TermId + ",";
            line += this.Classes.IND105GradeId + ",";
            line += this.Classes.IND100TermId + ",";
            line += this.Classes.IND100GradeId + ",";
            line += this.Classes.CPT3TermId + ",";
            line += this.Classes.CPT3GradeId + ",";
            line += this.Classes.CPT4TermId + ",";
            line += this.Classes.CPT4GradeId + ",";

            // The -1 defaults from the reader, and any other value below 1, become empty fields.
            line += (this.RetentionStatusId < 1 ? "" : this.RetentionStatusId.ToString()) + ",";
            line += (this.CompletionStatusId < 1 ? "" : this.CompletionStatusId.ToString()) + ",";
            
            line += (this.Credentials.IAM.Ticks > 0 ?  this.Credentials.IAM.ToShortDateString() : "") + ",";
            line += (this.Credentials.PLC.Ticks > 0 ?  this.Credentials.PLC.ToShortDateString() : "") + ",";
            line += (this.Credentials.IE.Ticks > 0 ?   this.Credentials.IE.ToShortDateString() : "") + ",";
            line += (this.Credentials.IM.Ticks > 0 ?   this.Credentials.IM.ToShortDateString() : "") + ",";
            // The other-credential text is written unquoted, exactly as read.
            line += this.Credentials.Credentials + ",";
            
            line += (this.CareerCoachAccess ? "Yes" : "No") + ",";
            line += this.CareerCoachContacts + ",";
            // C2 formats with the current culture's currency symbol and two decimals, for example
            // 15.5 as "$15.50" under en-US.
            line += this.HourlySalary.ToString("C2") + ",";
            line += (this.AdvancedPosition ? "Yes" : "No") + ",";
            line += (this.ExitDate.Ticks > 0 ? this.ExitDate.ToShortDateString() : "") + ",";
            // The unique identifier is repeated as the last field before the newline.
            line += this.UniqueIdentifier + "\n";

            return line.ToCharArray();
        }
    }
}
