/*
 * Lets a user choose sections of the selected participant's record and download them as one PDF.
 * Page_Load reads the participant from the session values ApplicantId and ApplicantName, and hides
 * the choices when no id is set. On the print click, each checked item's value picks a query from
 * sectionQueries. ReadSection runs that query for the applicant and turns the result into the list
 * shape BuildReport takes, and BuildReport appends a titled table to the same document. The
 * finished document is rendered and written to the response as an attachment.
 */
using dravavio.AppCode;
using dravavio.Entity;
using log4net;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls;

namespace dravavio.Print
{
    public class PrintSelector : System.Web.UI.Page
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected Label lblParticipant;
        protected Panel pnlSections;
        protected CheckBoxList cblSections;
        protected Button btnPrint;

        /// <summary>
        /// The query of each section that can be printed, keyed on the check box list's values.
        /// </summary>
        private static readonly Dictionary<string, string> sectionQueries = new Dictionary<string, string>
        {
            { "ParticipantData", "SELECT a.ApplicantId AS [Student ID], a.LastName AS [Last Name], a.FirstName AS [First Name], a.TrainingLocation AS [Location], a.CourseOfStudy AS [Course of Study], pp.ExitDate AS [Exit Date], er.ExitReasonDescription AS [Exit Reason] FROM Applicant a LEFT JOIN ProgramParticipation pp ON pp.ApplicantId = a.ApplicantId LEFT JOIN ExitReasonLookUp er ON er.ExitReasonId = pp.ExitReasonId WHERE a.ApplicantId = @ApplicantId" },
            { "CaseNotes", "SELECT CaseLogDate AS [Date], CoachInitials AS [Coach], CaseLogNote AS [Case Note] FROM CaseLog WHERE ApplicantId = @ApplicantId ORDER BY CaseLogDate" },
            { "WorkHistory", "SELECT Employer, EmploymentStartDate AS [Start Date], HourlySalary AS [Hourly Salary], AdvancedPosition AS [Advanced Position] FROM EmploymentRetention WHERE ApplicantId = @ApplicantId ORDER BY EmploymentStartDate" },
            { "Transcript", "SELECT at.TermId AS [Term], at.CoursesId AS [Course], g.GradeDescription AS [Grade] FROM ApplicantTranscript at LEFT JOIN CourseGradeLookUp g ON g.CourseGradeId = at.GradeId WHERE at.ApplicantId = @ApplicantId ORDER BY at.TermId" },
            { "Certificates", "SELECT cnl.CredentialNameDescription AS [Certificate], ac.DateAttained AS [Date Attained] FROM ApplicantCredential ac LEFT JOIN CredentialNameLookUp cnl ON cnl.CredentialNameId = ac.CredentialNameId WHERE ac.ApplicantId = @ApplicantId ORDER BY ac.DateAttained" }
        };

        protected void Page_Load(object sender, EventArgs e)
        {
            // An id made only of whitespace counts as no participant, the same as a missing one.
            if (Session["ApplicantId"] == null || string.IsNullOrWhiteSpace(Session["ApplicantId"].ToString()))
            {
                lblParticipant.Text = "No participant is selected.";
                pnlSections.Visible = false;
            }
            else
            {
                lblParticipant.Text = "Print for " + Session["ApplicantName"];
            }
        }

        protected void btnPrint_Click(object sender, EventArgs e)
        {
            string applicantId = Session["ApplicantId"].ToString();
            Document report = MigraDocPdf.Documents.CreateDocument();
            // Sections are added in the check box list's order, not in the order they were
            // checked. Each adds its title paragraph and table to the same last section, so they
            // follow one another in the PDF.
            foreach (ListItem item in cblSections.Items.Cast<ListItem>().Where(i => i.Selected))
            {
                // BuildReport prints the document's current title as the section heading, so the
                // title is set before each call. For example, ApplicantName "A" and item text
                // "Transcript" give the heading "A - Transcript".
                report.Info.Title = Session["ApplicantName"] + " - " + item.Text;
                // An item value that is not a key of sectionQueries throws KeyNotFoundException.
                MigraDocPdf.Tables.BuildReport(report, ReadSection(sectionQueries[item.Value], applicantId));
            }
            // After the loop, the title is reset to the participant's name alone; that is the
            // title the document has when it is rendered.
            report.Info.Title = Session["ApplicantName"].ToString();

            // true makes the renderer write Unicode text, which the DejaVu Sans font set in
            // CreateDocument can show.
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true);
            pdfRenderer.Document = report;
            pdfRenderer.RenderDocument();
            using (MemoryStream stream = new MemoryStream())
            {
                // false leaves the stream open, so ToArray can still read it after the save.
                pdfRenderer.PdfDocument.Save(stream, false);
                Response.Clear();
                Response.ContentType = "application/pdf";
                Response.AddHeader("Content-Disposition", "attachment; filename=" + applicantId + ".pdf");
                Response.BinaryWrite(stream.ToArray());
            }
            // Response.End throws ThreadAbortException to stop the page, so no page markup is
            // written after the PDF bytes.
            Response.End();
        }

        /// <summary>
        /// The section in the list shape BuildReport takes: the column titles, their widths in
        /// inches (the page's width shared out), then one string array per row.
        /// </summary>
        private static List<Array> ReadSection(string sql, string applicantId)
        {
            DataTable dt = new DataTable();
            SqlCommand cmd = Utility.GetSqlCommand(sql);
            cmd.Parameters.AddWithValue("@ApplicantId", applicantId);
            try
            {
                Utility.OpenSqlCommand(cmd);
                dt.Load(cmd.ExecuteReader());
            }
            catch (Exception ex)
            {
                // A failed query is only logged, and the section is still built from whatever dt
                // holds, possibly no columns at all.
                log.Error("SQL error " + sql, ex);
            }
            finally
            {
                Utility.CloseSqlCommand(cmd);
            }

            List<Array> theList = new List<Array>();
            // The column titles are the query's AS aliases, such as "Student ID" or "Case Note".
            theList.Add(dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
            // Every column gets an equal share of 7.5 inches, which is the letter page's 8.5
            // inches less two half-inch margins. ParticipantData's 7 columns get about 1.07 inches
            // each, and CaseNotes' 3 columns get 2.5 each. With no columns, nothing is divided.
            theList.Add(dt.Columns.Cast<DataColumn>().Select(c => 7.5 / dt.Columns.Count).ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                // Dates print in the current culture's short date pattern, without the time. A
                // database null is DBNull, whose ToString gives an empty cell.
                theList.Add(dr.ItemArray.Select(v => v is DateTime ? ((DateTime)v).ToString("d") : v.ToString()).ToArray());
            }
            return theList;
        }
    }
}
