-- Schema of the CaseMana database (SQLite). Columns of tables that the entity code reads with
-- SELECT * stand in the order it reads them by position. Flags that the code writes and reads as
-- 1/0 are integers; those it binds and reads as booleans are BIT.
CREATE TABLE Applicant (
    ApplicantId TEXT PRIMARY KEY,
    FirstName TEXT,
    LastName TEXT,
    TrainingLocation TEXT,
    EnrollmentDate DATETIME,
    DateOfBirth DATETIME,
    CourseOfStudy TEXT,
    EstGraduation DATETIME,
    FirstClasses DATETIME,
    FirstTerm TEXT,
    InTaaccct INTEGER,
    DateModified DATETIME
);

CREATE TABLE ApplicantCaseManager (
    CaseManagerId TEXT,
    ApplicantId TEXT,
    ApprovedDisability INTEGER,
    AnotherGrantId TEXT,
    EmploymentStatusId TEXT,
    Incumbent INTEGER NOT NULL DEFAULT 0,
    PriorGPA TEXT,
    TotalCreditHoursCompleted REAL,
    TAAEligible INTEGER,
    PellGrantRecd INTEGER,
    PastDueBillsCalvevan INTEGER,
    FirstGenStudent INTEGER,
    ApplicantRanking TEXT,
    EducationReportingId INTEGER,
    NSCCstudent INTEGER,
    SAT INTEGER,
    DateModified DATETIME
);

CREATE TABLE ProgramParticipation (
    AppStatusId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    ExitReasonId INTEGER,
    ExitDate DATETIME
);

CREATE TABLE ExitReasonLookUp (
    ExitReasonId INTEGER PRIMARY KEY,
    ExitReasonDescription TEXT
);

CREATE TABLE YesNoLookUp (
    YesNoId INTEGER PRIMARY KEY,
    YesNoDescription TEXT
);

CREATE TABLE Users (
    UsersId TEXT PRIMARY KEY,
    FirstName TEXT,
    LastName TEXT
);

CREATE TABLE CaseLog (
    CaseLogId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    CaseLogNote TEXT,
    CaseLogDate DATETIME,
    CoachInitials TEXT,
    LastEditCoach TEXT,
    LastEditDate DATETIME
);

CREATE TABLE EmploymentRetention (
    EmploymentRetentionId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    FirstQuarter BIT,
    SecondQuarter BIT,
    ThirdQuarter BIT,
    Employer TEXT,
    OccupationalCode TEXT,
    RelatedEmployment BIT,
    CurrentPosition BIT,
    AdvancedPosition DATETIME,
    HourlySalary REAL,
    EmploymentVerified BIT,
    EmploymentStartDate DATETIME,
    DateModified DATETIME,
    AdvVerifiedCodeId INTEGER
);

CREATE TABLE AdvVerifiedCodeLookUp (
    AdvVerifiedCodeId INTEGER PRIMARY KEY,
    AdvVerifiedCodeDescription TEXT
);

CREATE TABLE CoursesLookUp (
    CoursesId INTEGER PRIMARY KEY AUTOINCREMENT,
    Course TEXT,
    CoursesDescription TEXT,
    CIP TEXT,
    CreditHours REAL
);

CREATE TABLE CourseGradeLookUp (
    CourseGradeId INTEGER PRIMARY KEY,
    GradeDescription TEXT,
    GradePointValue REAL
);

CREATE TABLE ApplicantTranscript (
    ApplicantTranscriptId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    CoursesId TEXT,
    TermId TEXT,
    GradeId INTEGER,
    DateModified DATETIME
);

CREATE TABLE ApplicantTestScores (
    ApplicantTestScoresId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    TermId TEXT,
    Com_P_Alg INTEGER,
    Com_Alg INTEGER,
    Com_C_Alg INTEGER,
    Com_Trig INTEGER,
    Com_Read INTEGER,
    Com_Write INTEGER,
    Com_CIS INTEGER,
    Com_OAS INTEGER,
    DateModified DATETIME
);

CREATE TABLE ApplicantCourseOfStudy (
    ApplicantCourseOfStudyId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    CourseOfStudy TEXT,
    Term TEXT,
    FullOrPartTime TEXT,
    CalvevanGrad TEXT
);

CREATE TABLE CredentialTypeLookUp (
    CredentialTypeId INTEGER PRIMARY KEY,
    CredentialTypeDescription TEXT
);

CREATE TABLE CredentialNameLookUp (
    CredentialNameId INTEGER PRIMARY KEY AUTOINCREMENT,
    CredentialNameDescription TEXT,
    CredentialNotes TEXT,
    RowOrder INTEGER,
    Active INTEGER,
    CredentialTypeId INTEGER
);

CREATE TABLE ApplicantCredential (
    ApplicantCredentialId INTEGER PRIMARY KEY AUTOINCREMENT,
    ApplicantId TEXT,
    DateAttained DATETIME,
    CredentialNameId INTEGER
);

-- SQL Server reads a 'MM-dd-yyyy' text written into a date column as that date; this stores it
-- as the yyyy-MM-dd date that the rest of the code reads back.
CREATE TRIGGER ApplicantCredentialDateAttained AFTER INSERT ON ApplicantCredential
WHEN NEW.DateAttained GLOB '[0-9][0-9]-[0-9][0-9]-[0-9][0-9][0-9][0-9]'
BEGIN
    UPDATE ApplicantCredential
    SET DateAttained = substr(NEW.DateAttained, 7, 4) || '-' || substr(NEW.DateAttained, 1, 2) || '-' || substr(NEW.DateAttained, 4, 2)
    WHERE ApplicantCredentialId = NEW.ApplicantCredentialId;
END;

CREATE TABLE Log (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date DATETIME,
    Thread TEXT,
    Level TEXT,
    Logger TEXT,
    Message TEXT,
    Exception TEXT
);

INSERT INTO YesNoLookUp VALUES (1, 'Yes'), (2, 'No');
INSERT INTO ExitReasonLookUp VALUES (1, 'Completed program'), (2, 'Obtained employment'), (3, 'Withdrew'), (4, 'Other');
INSERT INTO AdvVerifiedCodeLookUp VALUES (1, 'Employer'), (2, 'Participant'), (3, 'Wage records');
INSERT INTO CourseGradeLookUp VALUES (1, 'A', 4), (2, 'B', 3), (3, 'C', 2), (4, 'D', 1), (5, 'F', 0), (6, 'W', 0);
INSERT INTO CredentialTypeLookUp VALUES (1, 'Industry certificate'), (2, 'College certificate'), (3, 'Degree');
INSERT INTO CredentialNameLookUp (CredentialNameId, CredentialNameDescription, CredentialNotes, RowOrder, Active, CredentialTypeId) VALUES
    (1, 'IAM', 'Industrial Automation and Mechatronics', 1, 1, 1),
    (2, 'PLC', 'Programmable Logic Controllers', 2, 1, 1),
    (3, 'IEC', 'Industrial Electricity', 3, 1, 1),
    (4, 'IMC', 'Industrial Maintenance', 4, 1, 1);
