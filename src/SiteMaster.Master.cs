/*
 * Ties each page's view state to a token that is kept in a browser cookie, rejects postbacks whose
 * token or user name differs, and fills the footer labels. Page_Init reuses a valid token cookie
 * or creates one, then subscribes to PreLoad. On the first request PreLoad stores the token and
 * user name in view state; on a postback it compares them. Page_Load shows the latest modification
 * time found in four tables and the assembly version.
 */
using dravavio.Entity;
using log4net;
using System;
using System.Reflection;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace dravavio
{
    public class SiteMaster : MasterPage
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string AntiXsrfTokenKey = "__AntiXsrfToken";
        private const string AntiXsrfUserNameKey = "__AntiXsrfUserName";
        private string _antiXsrfTokenValue;

        protected ContentPlaceHolder MainContent;
        protected Label lblCopyVersion;
        protected Label lblDate;

        protected void Page_Init(object sender, EventArgs e)
        {
            // The code below helps to protect against XSRF attacks
            var requestCookie = Request.Cookies[AntiXsrfTokenKey];
            Guid requestCookieGuidValue;
            // A missing cookie, or one whose value is not a GUID, is replaced with a new token.
            if (requestCookie != null && Guid.TryParse(requestCookie.Value, out requestCookieGuidValue))
            {
                // Use the Anti-XSRF token from the cookie
                _antiXsrfTokenValue = requestCookie.Value;
                Page.ViewStateUserKey = _antiXsrfTokenValue;
            }
            else
            {
                // Generate a new Anti-XSRF token and save to the cookie
                _antiXsrfTokenValue = Guid.NewGuid().ToString("N");
                Page.ViewStateUserKey = _antiXsrfTokenValue;

                var responseCookie = new HttpCookie(AntiXsrfTokenKey)
                {
                    HttpOnly = true,
                    Value = _antiXsrfTokenValue
                };
                // The cookie is marked Secure only when forms authentication requires SSL and the
                // current request is HTTPS.
                if (FormsAuthentication.RequireSSL && Request.IsSecureConnection)
                {
                    responseCookie.Secure = true;
                }
                Response.Cookies.Set(responseCookie);
            }

            // Subscribing to PreLoad makes the check run before the content page's Load handlers.
            Page.PreLoad += master_Page_PreLoad;
        }

        protected void master_Page_PreLoad(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Set Anti-XSRF token
                ViewState[AntiXsrfTokenKey] = Page.ViewStateUserKey;
                ViewState[AntiXsrfUserNameKey] = Context.User.Identity.Name ?? String.Empty;
            }
            else
            {
                // Validate the Anti-XSRF token
                if ((string)ViewState[AntiXsrfTokenKey] != _antiXsrfTokenValue
                    || (string)ViewState[AntiXsrfUserNameKey] != (Context.User.Identity.Name ?? String.Empty))
                {
                    // Thrown when either the stored token or the stored user name differs from the
                    // current one, for example after the cookie changes or the user signs in as
                    // someone else.
                    throw new InvalidOperationException("Validation of Anti-XSRF token failed.");
                }
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string lastUpdateDate = "";
            // Takes the largest DateModified across the three applicant tables, with CaseLog
            // contributing its LastEditDate.
            string query = "SELECT MAX(DateModified) AS Date FROM (SELECT DateModified FROM Applicant UNION SELECT DateModified FROM ApplicantCaseManager UNION SELECT DateModified FROM ApplicantTranscript UNION SELECT LastEditDate AS DateModified FROM CaseLog) x";
            object dt = Utility.ExecuteScalar(query);
            if (dt != null)
            {
                DateTime date;
                // If the value does not parse, date stays at DateTime.MinValue and that value is
                // what gets shown.
                DateTime.TryParse(dt.ToString(), out date);
                // The hour is 24-hour with no leading zero, so the text ends in "-9" or "-17".
                lastUpdateDate = date.ToString("M/d/yy-H");
            }
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            lblCopyVersion.Text = "&copy; 2016-" + DateTime.Now.ToString("yyyy") + "  ver.-" + version;
            lblDate.Text = lastUpdateDate;

        }
        /// <summary>
        /// Does nothing and does not cancel, so logging out continues.
        /// </summary>
        protected void Unnamed_LoggingOut(object sender, LoginCancelEventArgs e)
        {
        }
    }

}
