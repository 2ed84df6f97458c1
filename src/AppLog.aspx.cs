/*
 * Code-behind for a log-viewing page. On the first load it fills the start and end date boxes with
 * a wide default range. When a grid row is selected, it shows that row's message and loads the
 * row's stored exception text from the Log table by the row's data key.
 */
using System;
using System.Reflection;
using log4net;
using System.Data.SqlClient;
using System.Web.UI;

using System.Web.UI.WebControls;
using System.Drawing;

namespace dravavio
{
    public partial class AppLog : System.Web.UI.Page
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected void Page_Load(object sender, EventArgs e)
        {
            log.Debug("Entering AppLog page.");
            // The defaults are set only on the first request, so date values typed by the user
            // survive postbacks.
            if (!Page.IsPostBack)
            {
                txtStart.Text = "01/01/2010";
                txtEnd.Text = "12/31/2029";
            }
        }

        protected void gvLog_SelectedIndexChanged(object sender, EventArgs e)
        {
            GridView gv = (GridView)sender;
            GridViewRow selectedRow = gv.Rows[gv.SelectedIndex];
            // The message is read from the fifth cell (index 4) of the rendered row, so it depends
            // on the grid's column order.
            TableCell messageCell = selectedRow.Cells[4];
            String message = messageCell.Text;
            DataKey key = gv.SelectedDataKey;
            // The selected row's data key value is used as the Log Id for the extra lookup of the
            // Exception column.
            String exception = Entity.Utility.ExecuteScalarString("SELECT Exception FROM Log WHERE Id = " + key.Value);
            lblMessage.Text = message;
            if (String.IsNullOrWhiteSpace(exception))
            {
                lblException.Text = "Click Select to view the Exception";
                lblException.ForeColor = Color.Silver;
            }
            else
            {
                lblException.Text = Server.HtmlEncode(exception);
                lblException.ForeColor = Color.Red;
            }
         }



    }
}
