using System;
using System.Web.UI.WebControls;

namespace dravavio.Searches
{
    public class AddParticipant : System.Web.UI.Page
    {
        protected DetailsView dvParticipant;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The participant page sends an applicant whose id contains "M" here to be edited.
            if (!Page.IsPostBack && Session["ApplicantId"] != null && Session["ApplicantId"].ToString().Contains("M"))
            {
                dvParticipant.ChangeMode(DetailsViewMode.Edit);
            }
        }
    }
}
