/*
 * Gives the tests a scripted browser and direct database access. Site points DataDirectory at the
 * site's App_Data folder and runs SQL through Utility, so tests can seed rows and read what the
 * pages stored. WebForm keeps one cookie session and, after each response, keeps the address, the
 * body and the form fields a browser would post. Post and Click send those fields back with
 * overrides, using Name to turn short control ids into full names. Text, Grid and PdfTitle read
 * results out of the last response.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using dravavio.Entity;

namespace dravavio.Tests
{
    /// <summary>
    /// The running site (scripts/test.sh starts it) and the database that it and the entity code share.
    /// </summary>
    public static class Site
    {
        /// <summary>
        /// The site address comes from DRAVAVIO_URL when it is set. Paths are appended to it
        /// directly, so it must end with a slash.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("DRAVAVIO_URL") ?? "http://127.0.0.1:8089/";

        /// <summary>
        /// As a static constructor this runs before the first Sql or Scalar call. It sets
        /// DataDirectory to the full path of src/App_Data, three folders above the test's base
        /// directory.
        /// </summary>
        static Site()
        {
            string appData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "src", "App_Data");
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.GetFullPath(appData));
        }

        public static int Sql(string sql, params SqlParameter[] parameters)
        {
            return Utility.ExecuteNonQuery(sql, parameters);
        }

        public static string Scalar(string sql, params SqlParameter[] parameters)
        {
            object value = Utility.ExecuteScalar(sql, parameters);
            // A null result comes back as null, and any other value as its ToString text.
            return value == null ? null : value.ToString();
        }

        /// <summary>A participant with a unique id, as N + 8 digits.</summary>
        public static string NewApplicant(string lastName, string firstName)
        {
            // The id is N plus the last eight digits of the tick count; for example, ticks ending
            // in 12345678 give N12345678.
            string id = "N" + (DateTime.Now.Ticks % 100000000).ToString("D8");
            Sql("INSERT INTO Applicant (ApplicantId, FirstName, LastName, TrainingLocation, CourseOfStudy, InTaaccct) VALUES (@id, @first, @last, 'Main', 'Mechatronics', 0)",
                new SqlParameter("@id", id), new SqlParameter("@first", firstName), new SqlParameter("@last", lastName));
            // Sleeping 2 ms moves the clock on by at least 20,000 ticks, so a call made right
            // after this one reads a different tick count.
            System.Threading.Thread.Sleep(2);
            return id;
        }
    }

    /// <summary>
    /// A page as a browser holds it: its form fields, and postbacks that send them back.
    /// </summary>
    public class WebForm
    {
        /// <summary>
        /// Each WebForm has its own cookie container, so each acts as a separate browser session.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        /// <summary>
        /// Maps field names to values as a browser would post them; each HTML response rebuilds it.
        /// </summary>
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public string Html = "";
        public string ContentType = "";
        public byte[] Body;
        public HttpStatusCode Status;
        /// <summary>
        /// The address of the last response after any redirect; postbacks go here.
        /// </summary>
        public Uri Address;

        public WebForm(string path)
        {
            Load(client.GetAsync(Site.Url + path).Result);
        }

        public WebForm Get(string path)
        {
            Load(client.GetAsync(Site.Url + path).Result);
            return this;
        }

        /// <summary>Posts the form back, as __doPostBack(target, argument) does, with the values given.</summary>
        public WebForm Post(string target, string argument = "", params string[] nameValues)
        {
            // The fields are copied so the overrides below do not stay in Fields; Load then
            // replaces Fields with the response's fields.
            var form = new Dictionary<string, string>(Fields);
            // A target that already contains $ is taken as a full name; a short id is resolved
            // through Name.
            form["__EVENTTARGET"] = target.Contains("$") ? target : Name(target);
            form["__EVENTARGUMENT"] = argument;
            // nameValues alternates names and values; an odd count throws when the loop reads the
            // value after the last name.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                form[Name(nameValues[i])] = nameValues[i + 1];
            }
            // Posting to Address sends the form back to the page that rendered it.
            Load(client.PostAsync(Address, new FormUrlEncodedContent(form)).Result);
            return this;
        }

        /// <summary>Posts the form back by a click on the named button.</summary>
        public WebForm Click(string button, params string[] nameValues)
        {
            // The button is added last with the value x, as a browser reports the button it
            // submitted. Fields never holds submit inputs, so this is the only button the server
            // receives.
            return Post("", "", nameValues.Concat(new[] { button, "x" }).ToArray());
        }

        /// <summary>The full name of the field or control on the page whose name ends with $suffix.</summary>
        public string Name(string suffix)
        {
            // An exact field name is used as it is.
            if (Fields.ContainsKey(suffix)) return suffix;
            // Finds the first run of word characters and $ that ends in $suffix and is not part of
            // a longer name; for example, txtLastName finds ctl00$MainContent$txtLastName. With no
            // match the suffix is returned unchanged.
            Match m = Regex.Match(Html, "(?<![\\w$])[\\w$]*\\$" + Regex.Escape(suffix) + "(?![\\w$])");
            return m.Success ? m.Value : suffix;
        }

        /// <summary>The inner text of the element whose id ends with the given id.</summary>
        public string Text(string id)
        {
            // The id is used as a regex pattern and must sit at the end of the id attribute. The
            // text runs to the first closing tag, so a nested element cuts it short. The result is
            // null when no element matches.
            Match m = Regex.Match(Html, "id=\"[^\"]*" + id + "\"[^>]*>(.*?)</", RegexOptions.Singleline);
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        private void Load(HttpResponseMessage response)
        {
            Status = response.StatusCode;
            // The final response's RequestMessage carries the address after redirects, for example
            // AddParticipant.aspx after the add button.
            Address = response.RequestMessage.RequestUri;
            ContentType = response.Content.Headers.ContentType == null ? "" : response.Content.Headers.ContentType.MediaType;
            Body = response.Content.ReadAsByteArrayAsync().Result;
            // A response that is not HTML, such as a PDF, keeps the previous Html and Fields, so
            // the page can still be read and posted.
            if (!ContentType.Contains("html"))
            {
                return;
            }
            Html = System.Text.Encoding.UTF8.GetString(Body);
            Fields.Clear();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
            {
                string tag = m.Value;
                string name = Attribute(tag, "name"), type = Attribute(tag, "type") ?? "text";
                // Unnamed inputs and buttons are left out; Click sends the one button that is
                // pressed.
                if (name == null || type == "submit" || type == "button" || type == "image") continue;
                // Unchecked checkboxes and radios send nothing, as in a browser.
                if ((type == "checkbox" || type == "radio") && !tag.Contains("checked")) continue;
                // A checked checkbox without a value posts "on", the browser default.
                Fields[name] = Attribute(tag, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(Html, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // Only a selected attribute written before the value is recognised. Without one, a
                // single select falls back to its first option, as a browser submits it, and a
                // multiple select posts nothing.
                Match option = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success && !m.Value.Contains("multiple")) option = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (option.Success) Fields[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(option.Groups[1].Value);
            }
            foreach (Match m in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                // The line break right after the opening tag is not part of the value, so it is
                // trimmed.
                Fields[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            }
        }

        /// <summary>The title of the PDF the page sent, or null when it sent no PDF.</summary>
        public string PdfTitle()
        {
            if (ContentType != "application/pdf") return null;
            // A title written as a hex string after the FEFF byte-order mark holds UTF-16BE text.
            // Each pair of hex digits becomes one byte; for example, <FEFF0041> gives bytes 00 41
            // and the title A. With no match the title is an empty string, not null.
            Match m = Regex.Match(System.Text.Encoding.ASCII.GetString(Body), "/Title\\s*<FEFF([0-9A-F]*)>");
            byte[] utf16 = Enumerable.Range(0, m.Groups[1].Value.Length / 2).Select(i => Convert.ToByte(m.Groups[1].Value.Substring(i * 2, 2), 16)).ToArray();
            return System.Text.Encoding.BigEndianUnicode.GetString(utf16);
        }

        /// <summary>The inner HTML of the table whose id ends with the given id.</summary>
        public string Grid(string id)
        {
            // The match runs from the table tag to the first </table>, so a nested table ends it
            // early. When the table is missing the result is empty, so Contains assertions fail
            // plainly.
            Match m = Regex.Match(Html, "<table[^>]*id=\"[^\"]*" + id + "\".*?</table>", RegexOptions.Singleline);
            return m.Success ? m.Value : "";
        }

        private static string Attribute(string tag, string name)
        {
            // The leading whitespace stops the name from matching inside a longer attribute name.
            // Only double-quoted values are read, and they are HTML-decoded.
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }
}
