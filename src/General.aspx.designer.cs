namespace dravavio {
    public partial class General {
        protected System.Web.UI.WebControls.Panel pnlDisplay;
        protected System.Web.UI.WebControls.DropDownList ddlTable;
        protected System.Web.UI.WebControls.SqlDataSource SqlTablesDS;
        protected System.Web.UI.WebControls.Button btnDisplay;
        protected System.Web.UI.WebControls.Label lblRecords;
        protected System.Web.UI.WebControls.Label lblNoRecords;
        protected System.Web.UI.WebControls.Button btnPrintSetUp;
        protected System.Web.UI.WebControls.Panel pnlPrintColumns;
        protected System.Web.UI.WebControls.ListBox lbxColumnNames;
        protected System.Web.UI.WebControls.SqlDataSource SqlColumnNamesDS;
        protected System.Web.UI.WebControls.Button btnPrint;
        protected System.Web.UI.WebControls.GridView gvBrowse;
        protected System.Web.UI.WebControls.RadioButtonList rblEmployment;
        protected System.Web.UI.WebControls.Button btnPrintQuestionablEmployment;
        protected System.Web.UI.WebControls.GridView gvIncumbent;
        protected System.Web.UI.WebControls.Label lblPrintResponse;
        protected System.Web.UI.WebControls.SqlDataSource SqlIncumbentDS;
        protected System.Web.UI.WebControls.GridView GridView1;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
        protected System.Web.UI.WebControls.GridView GridView2;
        protected System.Web.UI.WebControls.SqlDataSource SqlDataSource2;
        protected System.Web.UI.WebControls.SqlDataSource SqlYesNoDS;
        protected System.Web.UI.WebControls.Button btnInTaaccctNotAnswered;
        protected System.Web.UI.WebControls.GridView gvNotInTaaccct;
        protected System.Web.UI.WebControls.SqlDataSource SqlNotInTaaccctDS;
        protected System.Web.UI.WebControls.Panel pnlCOSChange;
        protected System.Web.UI.WebControls.GridView gvCOSChange;
        protected System.Web.UI.WebControls.SqlDataSource SqlCOSChangeDS;
        protected System.Web.UI.WebControls.Panel pnlAwards;
        protected System.Web.UI.WebControls.GridView gvAwards;
        protected System.Web.UI.WebControls.SqlDataSource SqlAwardsDS;
    }
}
