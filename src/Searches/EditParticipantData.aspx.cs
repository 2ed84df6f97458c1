/*
 * Searches participants, remembers the chosen one in session state, and shows that participant's
 * records in one panel at a time: participant data, case notes, work history, transcript or
 * certificates. Picking a grid row writes ApplicantId, ApplicantName and
 * gvParticipantSelectedIndex to session, and the first load reads them back to refill the search.
 * Every Show/Hide button decides what to do by comparing its own Text with a literal "Hide ..."
 * caption, so captions set here and in the markup must match exactly. Opening a record panel first
 * calls HideAllPanels, which closes the other panels and resets their add forms. New case notes
 * and work history are saved through SqlDataSource inserts, while certificates are saved with SQL
 * text built here and passed to Utility.ExecuteNonQuery.
 */
using dravavio.Entity;
using log4net;
using System;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace dravavio.Searches
{
    public class EditParticipantData : System.Web.UI.Page
    {
        /// <summary>
        /// Shared by all requests of this page; here it only records failed work history inserts.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected Button btnSearchPanel;
        protected Panel pnlSearch;
        protected TextBox txtStudentID;
        protected TextBox txtLastName;
        protected TextBox txtFirstName;
        protected Button btnSearch;
        protected Button btnAdd;
        protected GridView gvParticipant;
        protected SqlDataSource SqlParticipantsDS;
        protected Label lblSelectedStudent;
        protected Button btnPrint;
        protected Button btnParticipantData;
        protected Button btnCaseNotes;
        protected Button btnWorkHistory;
        protected Button btnTranscript;
        protected Button btnCertificates;
        protected Panel pnlParticipantData;
        protected FormView fvParticipantData;
        protected SqlDataSource SqlParticipantDataDS;
        protected SqlDataSource SqlYesNoDS;
        protected SqlDataSource SqlExitReasonDS;
        protected Panel pnlWorkHistory;
        protected GridView gvEmploymentRetention;
        protected SqlDataSource SqlEmploymentRetentionDS;
        protected Panel pnlAddWorkHistory;
        protected Label Label5;
        protected TextBox txtEmployer;
        protected CheckBox cbxVerified;
        protected CheckBox cbxRelated;
        protected Label Label11;
        protected CheckBox cbx1stQtr;
        protected CheckBox cbx2ndQtr;
        protected CheckBox cbx3rdQtr;
        protected Label Label10;
        protected TextBox txtOccupationCode;
        protected CheckBox cbxCurrentPosition;
        protected Label Label7;
        protected TextBox txtHourlySalary;
        protected Label Label13;
        protected Syncfusion.JavaScript.Web.DatePicker dtpAdvPosDate;
        protected Label Label6;
        protected Syncfusion.JavaScript.Web.DatePicker dtpEmploymentStart;
        protected Label lblAdvVerifiedCode;
        protected DropDownList ddlAdvVerifiedCode;
        protected SqlDataSource SqlAdvVerifiedCodeDS;
        protected Button btnAddWorkHistory;
        protected Button btnCancelAddWorkHistory;
        protected Label lblWorkHistoryError;
        protected Panel pnlCaseNotes;
        protected Panel pnlAddCaseNotes;
        protected Label Label3;
        protected TextBox txtCaseNote;
        protected Label Label2;
        protected Syncfusion.JavaScript.Web.DatePicker dtpLogDateTime;
        protected Label Label4;
        protected DropDownList ddlCoachs;
        protected SqlDataSource SqlCoachsDS;
        protected Button btnAddCaseNotes;
        protected Button btnCancelAddCaseNotes;
        protected GridView gvCaseNotes;
        protected SqlDataSource SqlCaseNotesDS;
        protected SqlDataSource SqlCoachsDS2;
        protected Panel pnlTranscript;
        protected GridView gvTranscript;
        protected SqlDataSource SqlTranscriptDS;
        protected GridView gvTestScores;
        protected SqlDataSource SqlTestScoresDS;
        protected Panel pnlCertificates;
        protected Panel pnlAddCertificates;
        protected GridView gvCertificates;
        protected SqlDataSource SqlCredentialNameDS;
        protected SqlDataSource SqlCredentialTypeDS;
        protected Label Label8;
        protected TextBox txtCredentialNameDescription;
        protected Label Label15;
        protected TextBox txtCredentialNotes;
        protected Label Label14;
        protected DropDownList ddlCredentialTypeId;
        protected GridView gvAppCertificates;
        protected SqlDataSource SqlCertificatesDS;
        protected Panel pnlAddAppCertificates;
        protected Label Label9;
        protected Syncfusion.JavaScript.Web.DatePicker dtpCertificate;
        protected Label Label12;
        protected DropDownList ddlCredentialName;
        protected GridView gvCertificatesWS;
        protected Button btnAddAppCertificate;
        protected Button btnCancelAddAppCertificate;
        protected Button btnAddCertificate;
        protected Button btnCancelAddCertificate;
        protected SqlDataSource SqlCertificatesWSDS;

        /// <summary>
        /// Holds "Last First - id" for the current request only; it survives postbacks only through
        /// the copy stored in Session["ApplicantName"].
        /// </summary>
        public string Name_ID { get; set; }

        /// <summary>
        /// Guarantees that the two name keys are never null in session, so later ToString calls on
        /// them, such as the coach preselection in btnAddCaseNotes_Click, do not throw on a fresh
        /// session.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["ApplicantName"] == null)
            {
                Session["ApplicantName"] = "";
            }
            if (Session["CaseManagerName"] == null)
            {
                Session["CaseManagerName"] = "";
            }
            if (!Page.IsPostBack)
            {
                Page.SetFocus(txtStudentID);
                // A missing or empty ApplicantId means no participant is chosen: all panel buttons
                // and Print stay disabled, and the stored grid index defaults to the string "-1".
                if (Session["ApplicantId"] == null || Session["ApplicantId"].ToString() == "")
                {
                    Session["ApplicantId"] = "";
                    btnParticipantData.Enabled = false;
                    btnCaseNotes.Enabled = false;
                    btnWorkHistory.Enabled = false;
                    btnTranscript.Enabled = false;
                    btnCertificates.Enabled = false;
                    btnPrint.Enabled = false;
                    if (Session["gvParticipantSelectedIndex"] == null)
                    {
                        Session["gvParticipantSelectedIndex"] = "-1";
                    }
                    lblSelectedStudent.Text = "No student is selected";
                }
                else
                {
                    // Refills the ID box and reruns the search. btnSearch_Click also clears the
                    // selection, which empties ApplicantId and ApplicantName in session and stores
                    // -1 as the grid index before the next lines read it.
                    txtStudentID.Text = Session["ApplicantId"].ToString();
                    btnSearch_Click(sender, e);
                }
                int selectedIndex;
                // The stored index may be an int, written by gvParticipant_SelectedIndexChanged,
                // or the string "-1", so it is read through ToString and TryParse. Anything that
                // does not parse gives -1, which means no row is selected.
                if (Session["gvParticipantSelectedIndex"] == null || !Int32.TryParse(Session["gvParticipantSelectedIndex"].ToString(), out selectedIndex))
                {
                    selectedIndex = -1;
                }
                gvParticipant.SelectedIndex = selectedIndex;
            }
        }

        /// <summary>
        /// Remembers the chosen coach for the session, so the next new case note starts with that
        /// coach preselected.
        /// </summary>
        protected void ddlCoachs_SelectedIndexChanged(object sender, EventArgs e)
        {
            Session["CaseManagerName"] = ((DropDownList)sender).SelectedValue;
        }

        /// <summary>
        /// Keeps the session keys, the Name_ID label and the enabled state of the panel buttons in
        /// step with the grid selection. It is also called directly from btnSearch_Click after the
        /// selection is forced to -1.
        /// </summary>
        protected void gvParticipant_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView gv = (GridView)sender;
            // A negative index means nothing is selected: session values are emptied, every panel
            // is hidden and disabled, and Print is turned off.
            if(gv.SelectedIndex < 0)
            {
                lblSelectedStudent.Text = "No student is selected";
                Session["ApplicantId"] = "";
                Session["ApplicantName"] = "";
                Name_ID = "";
                pnlParticipantData.Visible = false;
                btnParticipantData.Enabled = false;
                btnParticipantData.Text = "Show Participant Data Panel - p";
                pnlCaseNotes.Visible = false;
                btnCaseNotes.Enabled = false;
                btnCaseNotes.Text = "Show Case Notes Panel - n";
                pnlWorkHistory.Visible = false;
                btnWorkHistory.Enabled = false;
                btnWorkHistory.Text = "Show Work History Panel - w";
                pnlTranscript.Visible = false;
                btnTranscript.Enabled = false;
                // The transcript caption is reset through its hide helper, while the other
                // captions are set inline.
                HideTranscriptPanel();
                pnlCertificates.Visible = false;
                btnCertificates.Enabled = false;
                btnCertificates.Text = "Show Certificates Panel - c";
                btnPrint.Enabled = false;
            }
            else
            {
                // SelectedValue is the row's data key. Cells 2 and 3 are read as last and first
                // name, so this depends on the grid's column order in the markup.
                Session["ApplicantId"] = gv.SelectedValue.ToString();
                TableCellCollection cells = gv.SelectedRow.Cells;
                string lastName = cells[2].Text;
                string firstName = cells[3].Text;
                // Drops the first three characters of the key. For example, key "ABC12345" with
                // last name "Last" and first name "First" gives "Last First - 12345". A key
                // shorter than three characters makes Substring throw.
                Name_ID = lastName + " " + firstName + " - " + gv.SelectedValue.ToString().Substring(3);
                Session["ApplicantName"] = Name_ID;
                btnParticipantData.Enabled = true;
                btnCaseNotes.Enabled = true;
                btnWorkHistory.Enabled = true;
                btnTranscript.Enabled = true;
                btnCertificates.Enabled = true;
                lblSelectedStudent.Text = "The selected student is " + Name_ID;
                btnPrint.Enabled = true;
            }
            // Stored as an int. Page_Load reads it back through ToString and TryParse.
            Session["gvParticipantSelectedIndex"] = gvParticipant.SelectedIndex;
        }

        /// <summary>
        /// Every bind clears the grid's selection. Setting SelectedIndex in code does not raise
        /// SelectedIndexChanged, so the session keys and the button states keep whatever the last
        /// selection set.
        /// </summary>
        protected void gvParticipant_DataBound(object sender, EventArgs e)
        {
            GridView gv = (GridView)sender;
            gv.SelectedIndex = -1;
        }

        /// <summary>
        /// Toggles by caption. Showing the search panel closes every record panel first.
        /// </summary>
        protected void btnSearchPanel_Click(object sender, EventArgs e)
        {
            if (btnSearchPanel.Text == "Hide Search Panel")
            {
                HideSearchPanel();
            }
            else
            {
                HideParticipantDataPanel();
                HideCaseNotesPanel();
                HideWorkHistoryPanel();
                HideTranscriptPanel();
                HideCertificatesPanel();
                pnlSearch.Visible = true;
                btnSearchPanel.Text = "Hide Search Panel";
            }
        }

        /// <summary>
        /// Empties the three filter boxes as well as hiding the panel.
        /// </summary>
        private void HideSearchPanel()
        {
            txtStudentID.Text = "";
            txtFirstName.Text = "";
            txtLastName.Text = "";
            pnlSearch.Visible = false;
            btnSearchPanel.Text = "Show Search Panel";
        }

        /// <summary>
        /// Each box is wrapped in % signs, so "123" becomes "%123%", and an empty box becomes "%%".
        /// The grid then binds against these parameter values.
        /// </summary>
        protected void btnSearch_Click(object sender, EventArgs e)
        {
            if (txtStudentID.Text.Length > 0)
            {
                SqlParticipantsDS.SelectParameters["ApplicantId"].DefaultValue = "%" + txtStudentID.Text + "%";
            }
            else
            {
                SqlParticipantsDS.SelectParameters["ApplicantId"].DefaultValue = "%%";
            }
            if (txtFirstName.Text.Length > 0)
            {
                SqlParticipantsDS.SelectParameters["FirstName"].DefaultValue = "%" + txtFirstName.Text + "%";
            }
            else
            {
                SqlParticipantsDS.SelectParameters["FirstName"].DefaultValue = "%%";
            }
            if (txtLastName.Text.Length > 0)
            {
                SqlParticipantsDS.SelectParameters["LastName"].DefaultValue = "%" + txtLastName.Text + "%";
            }
            else
            {
                SqlParticipantsDS.SelectParameters["LastName"].DefaultValue = "%%";
            }
            // A new search always drops the current participant, going through the same reset path
            // as clearing the selection.
            gvParticipant.SelectedIndex = -1;
            gvParticipant_SelectedIndexChanged(gvParticipant, e);
        }

        /// <summary>
        /// No query string is passed; the chosen participant is carried only in session state.
        /// </summary>
        protected void btnPrint_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Print/PrintSelector.aspx");
        }

        /// <summary>
        /// Closes the search panel and every record panel. The form view is also taken out of edit
        /// mode, so reopening participant data shows the saved record rather than a half-edited
        /// form.
        /// </summary>
        private void HideAllPanels()
        {
            HideSearchPanel();
            HideParticipantDataPanel();
            if(fvParticipantData.CurrentMode == FormViewMode.Edit)
            {
                fvParticipantData.ChangeMode(FormViewMode.ReadOnly);
            }
            HideCaseNotesPanel();
            HideWorkHistoryPanel();
            HideTranscriptPanel();
            HideCertificatesPanel();
        }

        protected void btnParticipantData_Click(object sender, EventArgs e)
        {
            if (btnParticipantData.Text == "Hide Participant Data Panel")
            {
                HideParticipantDataPanel();
            }
            else
            {
                // An ApplicantId that contains "M" goes to AddParticipant.aspx instead of opening
                // the form view here.
                if (Session["ApplicantId"].ToString().Contains("M"))
                { 
                    Response.Redirect("AddParticipant.aspx");
                }
                else
                { 
                    HideAllPanels();
                    // Rebinds after HideAllPanels so the form shows the current session
                    // participant.
                    fvParticipantData.DataBind();
                    pnlParticipantData.Visible = true;
                    btnParticipantData.Text = "Hide Participant Data Panel";
                    btnParticipantData.CssClass = "btn btn-primary btn-xs";
                }
            }
        }

        /// <summary>
        /// Also resets the add-case-note form through its cancel handler. The empty-string sender
        /// is ignored by that handler.
        /// </summary>
        private void HideParticipantDataPanel()
        {
            btnCancelAddCaseNotes_Click("", new EventArgs());
            pnlParticipantData.Visible = false;
            btnParticipantData.Text = "Show Participant Data Panel - p";
            btnParticipantData.CssClass = "btn btn-info btn-xs";
        }

        protected void btnCaseNotes_Click(object sender, EventArgs e)
        {
            if (btnCaseNotes.Text == "Hide Case Notes Panel")
            {
                HideCaseNotesPanel();
            }
            else
            {
                HideAllPanels();
                gvCaseNotes.DataBind();
                pnlCaseNotes.Visible = true;
                btnCaseNotes.Text = "Hide Case Notes Panel";
                btnCaseNotes.CssClass = "btn btn-primary btn-xs";
            }
        }

        /// <summary>
        /// Setting EditIndex to -1 leaves any in-row case note edit before the panel is hidden.
        /// </summary>
        private void HideCaseNotesPanel()
        {
            gvCaseNotes.EditIndex = -1;
            btnCancelAddCaseNotes_Click("", new EventArgs());
            pnlCaseNotes.Visible = false;
            btnCaseNotes.Text = "Show Case Notes Panel - n";
            btnCaseNotes.CssClass = "btn btn-info btn-xs";
        }

        protected void btnWorkHistory_Click(object sender, EventArgs e)
        {
            if (btnWorkHistory.Text == "Hide Work History Panel")
            {
                HideWorkHistoryPanel();
            }
            else
            {
                HideAllPanels();
                gvEmploymentRetention.DataBind();
                pnlWorkHistory.Visible = true;
                btnWorkHistory.Text = "Hide Work History Panel";
                btnWorkHistory.CssClass = "btn btn-primary btn-xs";
            }
        }

        /// <summary>
        /// The cancel handler clears the add-work-history fields, so a half-entered record is
        /// dropped when the panel closes.
        /// </summary>
        private void HideWorkHistoryPanel()
        {
            pnlWorkHistory.Visible = false;
            btnWorkHistory.Text = "Show Work History Panel - w";
            btnCancelAddWorkHistory_Click("", new EventArgs());
            btnWorkHistory.CssClass = "btn btn-info btn-xs";
        }

        protected void btnTranscript_Click(object sender, EventArgs e)
        {
            if (btnTranscript.Text == "Hide Transcript Panel")
            {
                HideTranscriptPanel();
            }
            else
            {
                HideAllPanels();
                gvTranscript.DataBind();
                gvTestScores.DataBind();
                pnlTranscript.Visible = true;
                btnTranscript.Text = "Hide Transcript Panel";
                btnTranscript.CssClass = "btn btn-primary btn-xs";
            }
        }

        /// <summary>
        /// The transcript panel has no add form, so hiding it only changes visibility, caption and
        /// style.
        /// </summary>
        private void HideTranscriptPanel()
        {
            pnlTranscript.Visible = false;
            btnTranscript.Text = "Show Transcript Panel - t";
            btnTranscript.CssClass = "btn btn-info btn-xs";
        }

        protected void btnCertificates_Click(object sender, EventArgs e)
        {
            if (btnCertificates.Text == "Hide Certificates Panel")
            {
                HideCertificatesPanel();
            }
            else
            {
                HideAllPanels();
                gvAppCertificates.DataBind();
                pnlCertificates.Visible = true;
                btnCertificates.Text = "Hide Certificates Panel";
                btnCertificates.CssClass = "btn btn-primary btn-xs";
            }
        }

        /// <summary>
        /// Also returns both certificate sub-forms to their starting layout through the cancel
        /// handler.
        /// </summary>
        private void HideCertificatesPanel()
        {
            pnlCertificates.Visible = false;
            btnCertificates.Text = "Show Certificates Panel - c";
            btnCancelAddAppCertificate_Click("", new EventArgs());
            btnCertificates.CssClass = "btn btn-info btn-xs";
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            Response.Redirect("AddParticipant.aspx");
        }

        /// <summary>
        /// Saves the exit date and exit reason through ProgramParticipation.Save, keyed by the
        /// form's data key. The event is not cancelled, so the FormView's own update still runs
        /// after this handler.
        /// </summary>
        protected void fvParticipantData_ItemUpdating(object sender, FormViewUpdateEventArgs e)
        {
            FormView fv = (FormView)sender;
            Entity.ProgramParticipation applicant = new Entity.ProgramParticipation();
            applicant.ApplicantId = fv.DataKey.Value.ToString();
            
            DateTime exitDate;
            string sExitDate = (fv.FindControl("ExitDateTextBox") as TextBox).Text;
            // The exit date is used only when it parses. In that case a reason that is empty or
            // unparsable is stored as 1: "" gives 0, which becomes 1, while "4" stays 4. With no
            // valid date, the reason is set to 0 and ExitDate is left unassigned on the new
            // object.
            if (!string.IsNullOrWhiteSpace(sExitDate) && DateTime.TryParse(sExitDate, out exitDate))
            {
                applicant.ExitDate = exitDate;
                int exitReasonId;
                string sExitReasonId = (fv.FindControl("ddlExitReason") as DropDownList).SelectedValue;
                Int32.TryParse(sExitReasonId, out exitReasonId);
                exitReasonId = exitReasonId == 0 ? 1 : exitReasonId;
                applicant.ExitReasonId = exitReasonId;
            }
            else
            {
                applicant.ExitReasonId = 0;
            }
            applicant.Save();
        }

        /// <summary>
        /// Works as a two-step button, with the caption as the state. The first click opens the
        /// form with the current time and the remembered coach. The second click inserts the note
        /// and closes the form.
        /// </summary>
        protected void btnAddCaseNotes_Click(object sender, EventArgs e)
        {
            if (btnAddCaseNotes.Text == "Add New Case Note")
            {
                gvCaseNotes.EditIndex = -1;
                dtpLogDateTime.Value = DateTime.Now;
                ddlCoachs.SelectedValue = Session["CaseManagerName"].ToString();
                pnlAddCaseNotes.Visible = true;
                btnCancelAddCaseNotes.Visible = true;
                btnAddCaseNotes.Text = "Save New Case Note";
                Page.SetFocus(txtCaseNote);
            }
            else
            {
                // A cleared date picker is replaced with the current time before the data source
                // inserts.
                if(dtpLogDateTime.Value == null)
                {
                    dtpLogDateTime.Value = DateTime.Now;
                }
                SqlCaseNotesDS.Insert();
                btnCancelAddCaseNotes_Click(sender, e);
            }
        }

        /// <summary>
        /// Hides the form and clears the note text. The date and coach are set again the next time
        /// the form opens.
        /// </summary>
        protected void btnCancelAddCaseNotes_Click(object sender, EventArgs e)
        {
            pnlAddCaseNotes.Visible = false;
            btnCancelAddCaseNotes.Visible = false;
            txtCaseNote.Text = "";
            btnAddCaseNotes.Text = "Add New Case Note";
        }

        /// <summary>
        /// Starting an in-row edit closes the add form, so only one case note editor is open at a
        /// time.
        /// </summary>
        protected void gvCaseNotes_RowEditing(object sender, GridViewEditEventArgs e)
        {
            btnCancelAddCaseNotes_Click(sender, new EventArgs());
        }

        /// <summary>
        /// While a row is in edit mode, copies the text of the hidden text boxes in cells 10 and 13
        /// into the date pickers in the same cells. Cell 10's controls are found by ID. Cell 13's
        /// are found by matching full type names, and the last match of each type wins. A value
        /// that does not parse leaves its picker unchanged.
        /// </summary>
        protected void gvEmploymentRetention_DataBound(object sender, EventArgs e)
        {
            GridView g = (GridView)sender;
            if (g.EditIndex > -1)
            {
                int rowId = g.EditIndex;
                GridViewRow row = g.Rows[rowId];
                TableCellCollection cells = row.Cells;
                DataControlFieldCell cell = (DataControlFieldCell)cells[10];
                if (cell.Controls.Count > 4)
                {
                    TextBox textbox = (TextBox)cell.FindControl("txtAdvancedPosition");
                    Syncfusion.JavaScript.Web.DatePicker dtp = (Syncfusion.JavaScript.Web.DatePicker)cell.FindControl("dtpAdvancedPosition");
                    if (dtp != null && textbox != null)
                    {
                        DateTime dt;
                        if (DateTime.TryParse(textbox.Text, out dt)) dtp.Value = dt;
                    }
                }
                // Acts only when cell 13 holds more than four controls. If either control is not
                // found, it stops without touching the picker.
                if (cells[13].Controls.Count > 4)
                {
                    TextBox textbox = null;
                    Syncfusion.JavaScript.Web.DatePicker dtp = null;
                    foreach (object o in cells[13].Controls)
                    {
                        if (o.GetType().ToString() == "Syncfusion.JavaScript.Web.DatePicker")
                        {
                            dtp = (Syncfusion.JavaScript.Web.DatePicker)o;
                        }
                        else if (o.GetType().ToString() == "System.Web.UI.WebControls.TextBox")
                        {
                            textbox = (TextBox)o;
                        }
                    }
                    if (dtp == null || textbox == null)
                    {
                        return;
                    }
                    DateTime startDate;
                    if (DateTime.TryParse(textbox.Text, out startDate)) dtp.Value = startDate;
                }
            }
        }

        /// <summary>
        /// Hides the Add button during a row edit and closes the add form, so the two editors never
        /// show together. RowCancelingEdit and RowUpdating show the button again.
        /// </summary>
        protected void gvEmploymentRetention_RowEditing(object sender, GridViewEditEventArgs e)
        {
            btnAddWorkHistory.Visible = false;
            btnCancelAddWorkHistory_Click(sender, e);
        }

        protected void gvEmploymentRetention_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            btnAddWorkHistory.Visible = true;
        }

        /// <summary>
        /// Fills the AdvancedPosition and EmploymentStartDate update parameters from the row's date
        /// pickers, because the data source does not read these values itself. A missing or null
        /// picker sends "". Dates are written with DateTime.ToString in the current culture.
        /// </summary>
        protected void gvEmploymentRetention_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            btnAddWorkHistory.Visible = true;
            GridView gv = (GridView)sender;
            int rowId = gv.EditIndex;
            GridViewRow row = gv.Rows[rowId];
            TableCellCollection cells = row.Cells;
            DataControlFieldCell cell = (DataControlFieldCell)cells[10];
            Syncfusion.JavaScript.Web.DatePicker dtp = (Syncfusion.JavaScript.Web.DatePicker)cell.FindControl("dtpAdvancedPosition");
            if (dtp != null && dtp.Value != null)
            {
                SqlEmploymentRetentionDS.UpdateParameters["AdvancedPosition"].DefaultValue = dtp.Value.ToString();
            }
            else
            {
                SqlEmploymentRetentionDS.UpdateParameters["AdvancedPosition"].DefaultValue = "";
            }
            cell = (DataControlFieldCell)cells[13];
            // Takes the first date picker found in cell 13 and stops looking.
            foreach (object o in cells[13].Controls)
            {
                if (o.GetType().ToString() == "Syncfusion.JavaScript.Web.DatePicker")
                {
                    dtp = (Syncfusion.JavaScript.Web.DatePicker)o;
                    break;
                }
            }
            if (dtp == null)
            {
                return;
            }
            if (dtp != null && dtp.Value != null)
            {
                SqlEmploymentRetentionDS.UpdateParameters["EmploymentStartDate"].DefaultValue = dtp.Value.ToString();
            }
            else
            {
                SqlEmploymentRetentionDS.UpdateParameters["EmploymentStartDate"].DefaultValue = "";
            }
        }
        /// <summary>
        /// Works as a two-step button like the case note one. The second click inserts through the
        /// data source and closes the form only on success.
        /// </summary>
        protected void btnAddWorkHistory_Click(object sender, EventArgs e)
        {
            if (btnAddWorkHistory.Text.Equals("Add New Work History"))
            {
                pnlAddWorkHistory.Visible = true;
                btnCancelAddWorkHistory.Visible = true;
                btnAddWorkHistory.Text = "Save Work History Note";
                Page.SetFocus(txtEmployer);
            }
            else
            {
                try
                {
                    // An exception from the insert is logged, and the message label is set instead
                    // of letting the exception reach the page.
                    SqlEmploymentRetentionDS.Insert();
                }
                catch (Exception ex)
                {
                    log.Error("Error adding new work history ", ex);
                    // The form stays open with what was entered, so it can be corrected.
                    lblWorkHistoryError.Text = "The work history could not be saved. Check the values entered.";
                    return;
                }
                btnCancelAddWorkHistory_Click(sender, e);
            }
        }

        /// <summary>
        /// Hides the form, restores the Add caption, and clears the text boxes and check boxes. The
        /// date pickers and the verified-code list keep their values.
        /// </summary>
        protected void btnCancelAddWorkHistory_Click(object sender, EventArgs e)
        {
            pnlAddWorkHistory.Visible = false;
            btnCancelAddWorkHistory.Visible = false;
            btnAddWorkHistory.Text = "Add New Work History";
            txtEmployer.Text = "";
            cbxVerified.Checked = false;
            cbxRelated.Checked = false;
            cbx1stQtr.Checked = false;
            cbx2ndQtr.Checked = false;
            cbx3rdQtr.Checked = false;
            txtOccupationCode.Text = "";
            cbxCurrentPosition.Checked = false;
            txtHourlySalary.Text = "";
        }

        /// <summary>
        /// The first click shows the applicant-certificate form and hides the certificate-list
        /// editor. The second click inserts an ApplicantCredential row and then resets both forms.
        /// </summary>
        protected void btnAddAppCertificate_Click(object sender, EventArgs e)
        {
            if (btnAddAppCertificate.Text.Equals("Add New Certificate for Applicant"))
            {
                pnlAddAppCertificates.Visible = true;
                pnlAddCertificates.Visible = false;
                btnCancelAddAppCertificate.Visible = true;
                btnAddCertificate.Visible = false;
                btnCancelAddCertificate.Visible = false;
                btnAddAppCertificate.Visible = true;
                btnAddAppCertificate.Text = "Save New Certificate for Applicant";
            }
            else
            {
                // Inserts only when a participant is chosen; otherwise the click just resets the
                // forms. Single quotes in the id are doubled so it can sit inside the quoted SQL
                // literal.
                if (Session["ApplicantId"] != null && !string.IsNullOrWhiteSpace(Session["ApplicantId"].ToString()))
                {
                    string applicantId = Session["ApplicantId"].ToString().Replace("'", "''");
                    DateTime date;
                    if(dtpCertificate.Value != null)
                    {
                        date = (DateTime)dtpCertificate.Value;
                    }
                    else
                    {
                        date = DateTime.Now;
                    }
                    int credentialNameId = Int32.Parse(ddlCredentialName.SelectedValue);
                    string query = "INSERT INTO ApplicantCredential(ApplicantId, DateAttained, CredentialNameId) VALUES ('" + applicantId + "', '";
                    // The date is written with a two-digit month and a two-digit day, followed by
                    // a four-digit year. The credential name id is written as an unquoted number.
                    query = query + date.ToString("MM-dd-yyyy") + "', " + credentialNameId + ");";
                    Utility.ExecuteNonQuery(query);
                    gvAppCertificates.DataBind();
                }
                btnCancelAddAppCertificate_Click(sender, e);
            }
        }

        /// <summary>
        /// Returns the certificate panel to its starting layout: the applicant list is visible,
        /// both add buttons are visible, both forms are hidden, the date is now and no credential
        /// name is selected.
        /// </summary>
        protected void btnCancelAddAppCertificate_Click(object sender, EventArgs e)
        {
            pnlAddAppCertificates.Visible = false;
            btnCancelAddAppCertificate.Visible = false;
            btnAddAppCertificate.Text = "Add New Certificate for Applicant";
            btnAddAppCertificate.Visible = true;
            btnAddCertificate.Visible = true;

            pnlAddCertificates.Visible = false;
            btnCancelAddCertificate.Visible = false;
            btnAddCertificate.Text = "Add/Edit List of Certificates";
            gvAppCertificates.Visible = true;

            dtpCertificate.Value = DateTime.Now;
            ddlCredentialName.SelectedIndex = -1;
        }

        /// <summary>
        /// The first click swaps in the editor for the credential-name lookup and hides the
        /// applicant list. The second click inserts a new active name with row order 1000.
        /// </summary>
        protected void btnAddCertificate_Click(object sender, EventArgs e)
        {
            if (btnAddCertificate.Text.Equals("Add/Edit List of Certificates"))
            {
                pnlAddAppCertificates.Visible = false;
                btnAddAppCertificate.Visible = false;
                btnCancelAddAppCertificate.Visible = false;
                pnlAddCertificates.Visible = true;
                btnAddCertificate.Visible = true;
                btnAddCertificate.Text = "Save New Certificate Changes";
                btnCancelAddCertificate.Visible = true;
                gvAppCertificates.Visible = false;
            }
            else
            {
                // Single quotes are doubled for the quoted SQL literals, for example O'Neil
                // becomes O''Neil.
                string name = txtCredentialNameDescription.Text.Replace("'", "''");
                string notes = txtCredentialNotes.Text.Replace("'", "''");
                int typeId = Int32.Parse(ddlCredentialTypeId.SelectedValue);
                string query = "INSERT INTO CredentialNameLookUp(CredentialNameDescription, CredentialNotes, RowOrder, Active, CredentialTypeId) ";
                query = query + " VALUES ('" + name + "', '" + notes + "', 1000, 1, " + typeId + ");";
                Utility.ExecuteNonQuery(query);
                // Rebinds both the lookup grid and the credential-name list, so the new name can
                // be chosen at once, then restores the default layout.
                gvCertificates.DataBind();
                ddlCredentialName.DataBind();
                btnCancelAddAppCertificate_Click(sender, e);
            }
        }
    }
}
