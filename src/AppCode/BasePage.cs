using System.Web.UI;

namespace dravavio.AppCode
{
    /// <summary>
    /// The base of the application's pages.
    /// </summary>
    public class BasePage : Page
    {
    }
}
