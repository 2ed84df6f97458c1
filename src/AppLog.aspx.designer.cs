namespace dravavio
{
    public partial class AppLog
    {
        protected global::System.Web.UI.WebControls.Label lblCurrentSite;
        protected global::System.Web.UI.WebControls.Panel Panel1;
        protected global::System.Web.UI.WebControls.DropDownList ddlLevel;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlLevelDS;
        protected global::System.Web.UI.WebControls.DropDownList ddlLogger;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlLoggerDS;
        protected global::System.Web.UI.WebControls.TextBox txtStart;
        protected global::System.Web.UI.WebControls.TextBox txtEnd;
        protected global::System.Web.UI.WebControls.Label lblMessage;
        protected global::System.Web.UI.WebControls.Label lblException;
        protected global::System.Web.UI.WebControls.GridView gvLog;
        protected global::System.Web.UI.WebControls.SqlDataSource SqlLogDS;
    }
}
