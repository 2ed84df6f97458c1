// Stand-in for Syncfusion's DatePicker web control: a TextBox whose text is the date, with the
// nullable Value that the pages read and set. It posts back like any other input.
using System;
using System.Web.UI.WebControls;

namespace Syncfusion.JavaScript.Web
{
    public class DatePicker : TextBox
    {
        public DateTime? Value
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(Text, out date) ? date : (DateTime?)null;
            }
            set { Text = value == null ? "" : value.Value.ToString("MM/dd/yyyy"); }
        }
    }
}
