using System.Web;

namespace dravavio.AppCode
{
    /// <summary>
    /// Typed access to values kept in the current user's session.
    /// </summary>
    public static class SessionVar
    {
        /// <summary>
        /// Returns the value stored under key, or the type's default when there is none.
        /// </summary>
        public static T Get<T>(string key)
        {
            object value = HttpContext.Current.Session[key];
            return value == null ? default(T) : (T)value;
        }

        public static void Set(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }
    }
}
