/*
 * Two tools share this page: browsing any table picked in ddlTable in a sortable, paged grid and
 * printing chosen columns of it, and listing applicants whose employment data needs checking,
 * where the grid can be edited and printed. fillBrowseGrid is the one path that rebuilds the
 * browse grid, and it reads the sort column and direction kept in session state across postbacks.
 * Every print handler builds a List<Array> of titles, then column widths, then rows as text,
 * passes it to MigraDocPdf.Tables.BuildReport, and ends in Write2PdfAndExport, which renders the
 * PDF, saves it to a temporary file and streams it as a download.
 */
using dravavio.AppCode;
using dravavio.Entity;
using dravavio.Import;
using dravavio.Massive;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.IO;
using MigraDocCore.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Web.Security;
using System.Reflection;
using log4net;
using log4net.Config;
using System.Threading;
using System.IO;
using OfficeOpenXml;

using PdfSharpCore.Pdf;

namespace dravavio {
    public partial class General : BasePage {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger
                                                    ( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// Props for sorting grid and saving in session variables
        /// </summary>
        private string sortCol {
            // Read and written through SessionVar under the key sortCol, so the chosen sort column
            // outlives the page object, which is created anew for every request.
            get { return SessionVar.Get<string>( "sortCol" ); }
            set { SessionVar.Set( "sortCol", value ); }
        }
        /// <summary>
        /// In this file it only ever holds "", "ASC" or "DESC", and fillBrowseGrid appends it
        /// unbracketed after ORDER BY.
        /// </summary>
        public string sortDir {
            get { return SessionVar.Get<string>( "sortDir" ); }
            set { SessionVar.Set( "sortDir", value ); }
        }

        /*  Browse Table   *
         * * * * * * * * */

        /// <summary>
        /// Occurs when the web page is loaded. Set variables for initial display on page.
        /// </summary>
        protected void Page_Load( object sender, EventArgs e ) {
            // Sort state and the print message are reset only on the first request; postbacks keep
            // the session values, so paging continues in the same order.
            if ( !Page.IsPostBack ) {
                lblPrintResponse.Text    = "";
                sortCol = "";
                sortDir = "";
            }
        }//Page_Load

        /// <summary>
        /// Occurs when the page index changes on the browse grid.
        /// </summary>
        protected void gvBrowse_PageIndexChanging( object sender, GridViewPageEventArgs e ) {
            // The grid's data source is not kept between requests, so the data is loaded again
            // before the new page index is set and the grid rebound; any error is only logged.
            try {
                log.Debug( "Attempt to page tables gridview" );

                fillBrowseGrid();

                gvBrowse.PageIndex = e.NewPageIndex;
                gvBrowse.DataBind();
            }
            catch ( Exception ex ) {
                log.Error( ex.Message, ex );
            }
        }

        /// <summary>
        /// Occurs when a row of the browse grid is data bound. Collects the column names from the header.
        /// </summary>
        protected void gvBrowse_RowDataBound( object sender, GridViewRowEventArgs e ) {
            // The header row is recognised by the name of its row type, and each header cell's
            // field text is added to columnNames.
            if ( e.Row.RowType.ToString().Equals( "Header" ) ) {
                foreach ( DataControlFieldHeaderCell cell in e.Row.Cells ) {
                    columnNames.Add( cell.ContainingField.ToString() );
                }
            }
        }

        /// <summary>
        /// Exists per request; fillBrowseGrid clears it just before binding, so it holds only the
        /// headers of the latest bind.
        /// </summary>
        List<string> columnNames = new List<string>();

        /// <summary>
        /// Occurs when clicking btnDisplay link. Displays the table records chosen in ddlSelect.
        /// </summary>
        protected void btnDisplay_Click( object sender, EventArgs e ) {
            // A newly displayed table starts unsorted, so the sort state is cleared before the
            // fill.
            log.Debug( "Show records clicked." );

            sortCol = "";
            sortDir = "";

            fillBrowseGrid();
        }

        /// <summary>
        /// Fill gvBrowse the browse gridview.
        /// </summary>
        private void fillBrowseGrid() {
            // The grid is emptied first, so an empty table choice or a failed query leaves no rows
            // from the previous table on screen.
            try {
                log.Debug( "Fill browser grid entered." );
                log.Debug( "Clear table grid data." );
                gvBrowse.DataSource = null;
                gvBrowse.DataBind();

                log.Debug( "Get table data from DB." );
                string tableName = ddlTable.SelectedValue;
                // With no table selected the method returns with the grid empty and the labels
                // unchanged.
                if ( string.IsNullOrWhiteSpace( tableName ) ) return;

                var db = new DynamicModel( "CaseManaConnectionString", tableName );

                string sql = string.Empty;
                // Both sort values are needed for an ORDER BY. Each closing bracket is doubled, so
                // a table named a]b becomes [a]]b] and stays one bracketed identifier.
                if ( string.IsNullOrWhiteSpace( sortCol ) || string.IsNullOrWhiteSpace( sortDir ) ) {
                    sql = "SELECT * FROM [" + tableName.Replace( "]", "]]" ) + "]";
                }
                else {
                    // For example, sortCol "Name" and sortDir "DESC" on table Cases give SELECT *
                    // FROM [Cases] ORDER BY [Name] DESC.
                    sql = "SELECT * FROM [" + tableName.Replace( "]", "]]" ) + "] ORDER BY [" + sortCol.Replace( "]", "]]" ) + "] " + sortDir;
                }
                var records = db.Query( sql );
                DataTable dataTable = records.ToDataTable();
                DataView dataView = new DataView( dataTable );

                if ( dataTable != null && dataView.Count > 0 ) {
                    log.Debug( "Filter applied, records exist." );
                    lblRecords.Visible = true;
                    lblNoRecords.Visible = false;
                }
                else {
                    log.Debug( "Filter applied, no records to display." );
                    lblRecords.Visible = false;
                    lblNoRecords.Text = "The " + tableName + " table is empty.";
                    lblNoRecords.Visible = true;
                }

                log.Debug( "Configure grid datasource and update total records display." );

                // The column-choice panel is hidden because the grid may now show another table;
                // btnPrintSetUp shows it again.
                pnlPrintColumns.Visible = false;
                columnNames.Clear();
                gvBrowse.DataSource = dataView;
                gvBrowse.DataBind();
                lblRecords.Text = "Total Records:  " + dataView.Count.ToString();
                log.Debug( "Leaving fill table grid." );
            }
            catch ( Exception ex ) {
                // On any failure the count label is hidden and a fixed message is shown in its
                // place.
                log.Error( ex.Message, ex );
                lblRecords.Visible = false;
                lblNoRecords.Text = "The table could not be read.";
                lblNoRecords.Visible = true;
            }
        }


        /*  Questionable Employment   *
         * * * * * * * * * * * * * * * */
        
        protected void gvIncumbent_RowUpdating( object sender, GridViewUpdateEventArgs e ) {
            // The ApplicantId key of the edited row selects the records updated below.
            string appId = e.Keys["ApplicantId"].ToString();
            
            var oldIncumbent = e.OldValues["Incumbent"];
            var newIncumbent = e.NewValues["Incumbent"];
            var oldSalary    = e.OldValues["HourlySalary"];
            var newSalary    = e.NewValues["HourlySalary"];

            // The values are boxed objects, so their text is compared instead; null reads as "".
            if ( !Convert.ToString( oldIncumbent ).Equals( Convert.ToString( newIncumbent ) ) ) {
                ApplicantCaseManager acm = ApplicantCaseManager.GetApplicantCaseManagerByApplicantId( appId );

                int incumbent;
                // Text that does not parse as an integer is ignored and the case manager record is
                // left unchanged.
                if ( int.TryParse( Convert.ToString( newIncumbent ), out incumbent ) ) {
                    acm.Incumbent = incumbent;
                    acm.Save();
                }
            }

            if ( !Convert.ToString( oldSalary ).Equals( Convert.ToString( newSalary ) ) ) {
                // Gets the applicant's retention records as of the current time and updates only
                // the last one in the list.
                List<EmploymentRetention> listEre = EmploymentRetention.GetEmploymentRetentionByApplicantId( appId, DateTime.Now );
                if ( listEre != null ) {
                    EmploymentRetention ere = listEre[listEre.Count - 1];
                    double salary;
                    if ( double.TryParse( Convert.ToString( newSalary ), out salary ) ) {
                        ere.HourlySalary = salary;
                        ere.Save();
                    }
                }
            }
        }//gvIncumbent_RowUpdating

        protected void rblEmployment_SelectedIndexChanged( object sender, EventArgs e ) {
            RadioButtonList rbl = ( RadioButtonList ) sender;
            string value = rbl.SelectedValue;

            // Values 1 to 3 each show exactly one of the three grids; any other value leaves
            // visibility as it was.
            switch ( value ) {
                case "1" :
                    gvIncumbent.Visible = true;
                    GridView1.Visible = false;
                    GridView2.Visible = false;
                    break;

                case "2" :
                    gvIncumbent.Visible = false;
                    GridView1.Visible = true;
                    GridView2.Visible = false;
                    break;

                case "3" :
                    gvIncumbent.Visible = false;
                    GridView1.Visible = false;
                    GridView2.Visible = true;
                    break;
            }

        }//rblEmployment_SelectedIndexChanged

        protected void LinkButton_Click( object sender, EventArgs e ) {
            LinkButton linkButton = ( LinkButton ) sender;
            // The link's own text is the applicant id, handed to the edit page through the session
            // key ApplicantId.
            string appId = linkButton.Text;

            Session["ApplicantId"] = appId;
            Response.Redirect( "~/Searches/EditParticipantData.aspx" );
        }//LinkButton_Click

        protected void btnPrintQuestionablEmployment_Click( object sender, EventArgs e ) {
            log.Debug( "Entering btnPrintQuestionablEmployment_Click" );

            // Rows.Count counts only the rows the grids currently show; when all three are empty,
            // nothing is printed and no file is sent.
            if ( gvIncumbent.Rows.Count < 1 && GridView1.Rows.Count < 1 && GridView2.Rows.Count < 1 ) {
                log.Debug( "Nothing selected to print." );
                return;
            }

            string questionableEmployment = "";
            // Element 0 holds the titles, element 1 the column widths, and each later element one
            // row of text.
            List<Array> theList = new List<Array>();
            string[] titleArray = new string[3] { "App Id", "Incumbent", "Hourly Wage" };
            theList.Add( titleArray );

            double[] colWidths = new double[3] { .75, .75, 1.5 };
            theList.Add( colWidths );

            DataView dataView = null;
            // Selection "1" and "2" pick their own data source; any other value, including no
            // selection, falls through to SqlDataSource2. The rows come from the data source
            // again, not from the grid.
            if ( rblEmployment.SelectedValue.Equals( "1" ) ) {
                questionableEmployment = "Incumbent Not Specified";
                dataView = ( DataView ) SqlIncumbentDS.Select( DataSourceSelectArguments.Empty );
            }
            else if ( rblEmployment.SelectedValue.Equals( "2" ) ) {
                questionableEmployment = "Not Incumbent, Has Wage";
                dataView = ( DataView ) SqlDataSource1.Select( DataSourceSelectArguments.Empty );
            }
            else {
                questionableEmployment = "Incumbent, No Wage";
                dataView = ( DataView ) SqlDataSource2.Select( DataSourceSelectArguments.Empty );
            }

            DataTable dt = dataView.ToTable();
            DataRowCollection drc = dt.Rows;

            foreach ( DataRow dr in drc ) {
                object[] itemArray = dr.ItemArray;
                // The first three columns of each row are taken in order to match the three
                // titles; a DBNull value becomes empty text.
                string[] rowArray = new string[3] { itemArray[0].ToString(), itemArray[1].ToString(), itemArray[2].ToString() };
                theList.Add( rowArray );
            }

            Document report = MigraDocPdf.Documents.CreateDocument();
            report.Info.Title = questionableEmployment;
            MigraDocPdf.Tables.BuildReport( report, theList );
            Write2PdfAndExport( report );

        }//btnPrintQuestionablEmployment_Click

        private void Write2PdfAndExport( Document report ) {
            log.Debug( "Entering Write2PdfAndExport" );

//          Save the document...
            DdlWriter.WriteToFile( report, "C:\\Temp\\MigraDoc.mdddl" );
            // The true argument asks the renderer for Unicode text encoding.
            PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer( true );
            pdfRenderer.Document = report;

            pdfRenderer.RenderDocument();
            // The GUID in "N" format is 32 hex digits, uppercased here, so each print gets its own
            // file, and the same name is offered as the download name.
            string tempFileName = Guid.NewGuid().ToString( "N" ).ToUpper() + ".pdf";
            string tempFilePath = "C:\\Temp\\" + tempFileName;
            pdfRenderer.PdfDocument.Save( tempFilePath );

            HttpContext context = System.Web.HttpContext.Current;
            HttpResponse response = context.Response;

            // Buffered page output is discarded so that only the PDF bytes reach the browser.
            response.ClearContent();
            response.Clear();
            response.ContentType = "application/pdf";
            response.AddHeader( "Content-Disposition", "attachment; filename=" + tempFileName + ";" );
            response.TransmitFile( tempFilePath );
            response.Flush();

            try {
                // Response.End stops the page by raising ThreadAbortException, which is swallowed
                // here while other errors are logged; the finally block deletes the temporary file
                // once it has been flushed to the client.
                response.End();
            }
            catch ( System.Threading.ThreadAbortException ex ) {
                // Ignore
            }
            catch ( Exception ex ) {
                log.Error( "Error sending PDF.", ex );
            }
            finally {
                try {
                    File.Delete( tempFilePath );    //Delete the temporary file
                }
                catch ( Exception ex ) {
                    log.Error( "Unable to delete temporary print file " + tempFileName, ex );
                }
            }

            lblPrintResponse.Text = "The page is at " + tempFilePath;

        }//Write2PdfAndExport

        protected void btnInTaaccctNotAnswered_Click( object sender, EventArgs e ) {
            log.Debug( "Entering btnInTaaccctNotAnswered_Click" );

            // Nothing is printed when the grid shows no rows.
            if ( gvNotInTaaccct.Rows.Count < 1 ) {
                log.Debug( "Nothing selected to print." );
                return;
            }

            string gridName = "InTaaccct Not Answered";
            List<Array> theList = new List<Array>();
            string[] titleArray = new string[2] { "App Id", "InTaaccct" };
            theList.Add( titleArray );

            double[] colWidths = new double[2] { .75, .75 };
            theList.Add( colWidths );

            // The two columns of each row are read from the data source again, matching the two
            // titles.
            DataView dataView = ( DataView ) SqlNotInTaaccctDS.Select( DataSourceSelectArguments.Empty );

            DataTable dt = dataView.ToTable();
            DataRowCollection drc = dt.Rows;

            foreach ( DataRow dr in drc ) {
                object[] itemArray = dr.ItemArray;
                string[] rowArray = new string[2] { itemArray[0].ToString(), itemArray[1].ToString() };
                theList.Add( rowArray );
            }

            Document report = MigraDocPdf.Documents.CreateDocument();
            report.Info.Title = gridName;
            MigraDocPdf.Tables.BuildReport( report, theList );
            Write2PdfAndExport( report );

        }//btnInTaaccctNotAnswered_Click

        protected void btnPrintSetUp_Click( object sender, EventArgs e ) {
            // The column list box is rebound before the panel where columns are chosen is shown.
            lbxColumnNames.DataBind();
            pnlPrintColumns.Visible = true;

        }//btnPrintSetUp_Click

        protected void btnPrint_Click( object sender, EventArgs e ) {
            //          Build the list of columns (as indices) we want
            ListItemCollection lic = lbxColumnNames.Items;
            // With no column selected, the handler returns without printing.
            int[] selectedIndices = lbxColumnNames.GetSelectedIndices();
            if ( selectedIndices.Length == 0 ) return;

            // Each name is bracketed and its closing brackets doubled. Selecting A and B gives "],
            // [A], [B"; Substring(2) drops the leading "],", and the closing bracket added below
            // yields SELECT  [A], [B] FROM [T].
            string cols = "";
            foreach ( int selected in selectedIndices ) {
                cols += "], [" + lic[selected].Text.Replace( "]", "]]" );
            }
            //          Read the selected columns from the table
            DataView    dv      = null;
            DataTable   dt      = new DataTable();
            string      sql     = "SELECT " + cols.Substring( 2 ) + "] FROM [" + ddlTable.SelectedValue.Replace( "]", "]]" ) + "]";
            SqlCommand  cmd     = Entity.Utility.GetSqlCommand( sql );
                
            try {
                    Entity.Utility.OpenSqlCommand( cmd );
                    // The reader's rows are loaded into the DataTable, and the finally block
                    // closes the command whether or not the query succeeded.
                    SqlDataReader rdr   = cmd.ExecuteReader();
                          dt.Load( rdr );
                          dv = new DataView( dt );
            }
            catch ( Exception ex ) {
                log.Error( "SQL error " + sql, ex );
            }
            finally {
                Entity.Utility.CloseSqlCommand( cmd );
            }
            // dv stays null only when the query failed, which has already been logged.
            if ( dv == null ) return;

            string gridName = ddlTable.SelectedValue + " Table Records";
                   
            //          Build a list with the titles and follow with the data to be printed.
            List<Array> theList     = new List<Array>();
            string[] titleArray     = new string[dv.Table.Columns.Count];
            double[] titleColWidths = new double[dv.Table.Columns.Count];
            int index               = 0;

            // Setup the Column Headings
            foreach ( DataColumn col in dv.Table.Columns ) {
                titleArray[index]     = col.ColumnName;
                // The width grows with the length of the column name and has a floor of .75:
                // "HourlySalary" has 12 characters and gets .96, while "Id" gets 2 × .08 = .16,
                // raised to .75.
                double colWidth       = col.ColumnName.Length * .08;
                titleColWidths[index] = colWidth < .75 ? .75 : colWidth;
                index++;
            }
            theList.Add( titleArray );
            theList.Add( titleColWidths );

            // Setup the Column Values
            DataRowCollection drc = dv.ToTable().Rows;

            foreach ( DataRow dr in drc ) {
                object[] itemArray     = dr.ItemArray;
                // Every column is turned into text, so the row width always matches the title
                // count.
                string[] rowArray      = new string[itemArray.Count()];
                for ( int i = 0; i < itemArray.Count(); i++ ) {
                    rowArray[i]        = itemArray[i].ToString();
                }
                theList.Add( rowArray );
            }

            Document report = MigraDocPdf.Documents.CreateDocument();
            report.Info.Title = gridName;
            MigraDocPdf.Tables.BuildReport( report, theList );
            Write2PdfAndExport( report );
        }//btnPrint_Click

        /// <summary>
        /// Occur on sorting on the browse grid.
        /// </summary>
        protected void gvBrowse_Sorting( object sender, GridViewSortEventArgs e ) {
            // The direction toggles on every click, whatever the column: empty gives ASC, ASC
            // gives DESC, DESC gives ASC. Clicking Name three times gives ASC, DESC, ASC, and
            // clicking another column after a DESC sorts it ASC.
            sortCol = e.SortExpression;
            sortDir = string.IsNullOrWhiteSpace( sortDir ) ? "ASC" : sortDir.Equals( "DESC" ) ? "ASC" : "DESC";
            fillBrowseGrid();
        }//gvBrowse_Sorting
    }//class dravavio general Page
} //namespace dravavio
