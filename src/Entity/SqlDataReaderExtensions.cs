/*
 * Extension methods on DbDataReader read a column as a string, int, double, bool or DateTime and
 * return a default instead of throwing on a null column or a value that does not parse. For each
 * type, an index overload does the work, and a name overload resolves the ordinal with GetOrdinal
 * and delegates to it. The string read trims, the bool read falls back to reading the value as
 * text, and the date read parses the value's text as month/day/year with an optional time. Two
 * helpers build SQL values: EscapeSqlLiteral for quoted literals and CollegeTermToDate for
 * six-character term codes.
 */
using log4net;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace dravavio.Entity
{
    //Gives you back a value, no matter what.
    //Use the reader.SafeGetString("ColumnName") by itself for strings
    //Use the reader.SafeGetInt32("ColumnName", 0) to get the int back with a 0 as the default if there is an error
    public static class SqlDataReaderExtensions
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only a null column yields defaultValue, because for any other value TryParse overwrites
        /// it. So text that does not parse as an int, such as "12.5", returns 0.
        /// </summary>
        public static int SafeGetInt32(this DbDataReader reader, int columnIndex, int defaultValue = -1)
        {
            if (!reader.IsDBNull(columnIndex))
            {
                int.TryParse(reader.GetValue(columnIndex).ToString(), out defaultValue);

            }
            return defaultValue;
        }
        public static int SafeGetInt32(this DbDataReader reader, string columnName, int defaultValue = -1)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return SafeGetInt32(reader, ordinal, defaultValue);
        }

 
        /// <summary>
        /// Returns the value's ToString text, trimmed unless trimResult is false. A null column
        /// returns defaultValue untrimmed.
        /// </summary>
        public static string SafeGetString(this DbDataReader reader, int columnIndex, string defaultValue = "", bool trimResult = true)
        {
            if (!reader.IsDBNull(columnIndex))
            {
                string columnValue = reader.GetValue(columnIndex).ToString();
                if (trimResult) { // remove the leading and trailing whitespace characters
                    columnValue = columnValue.Trim();
                }
                return columnValue;
            }
            else
            {
                return defaultValue;
            }
        }
        public static string SafeGetString(this DbDataReader reader, string columnName, string defaultValue = "")
        {
            int ordinal = reader.GetOrdinal(columnName);
            // The by-name overload always trims.
            return SafeGetString(reader, ordinal, defaultValue, true);
        }

        /// <summary>
        /// Works on the value's text and expects month/day/year, then optionally an h:m:s time and
        /// AM or PM, separated by spaces. Example: "3/7/2020 1:05:09 PM" splits into "3/7/2020",
        /// "1:05:09" and "PM", which gives hour 13 and 7 March 2020 13:05:09.
        /// </summary>
        public static DateTime SafeGetDateTime(this DbDataReader reader, int columnIndex, DateTime defaultValue = new DateTime())
        {
            if (!reader.IsDBNull(columnIndex))
            {
                try
                {
                    string[] sdtSplit = reader.GetValue(columnIndex).ToString().Split(' ');
                    string[] split = sdtSplit[0].Split('/');
                    int hour = 0, minute = 0, second = 0;
                    // A time part needs all three fields. A time such as "1:05" throws on
                    // split2[2], and the catch below then returns DateTime's default rather than
                    // the caller's defaultValue.
                    if (sdtSplit.Length > 1 && sdtSplit[1] != null)
                    {
                        string[] split2 = sdtSplit[1].Split(':');
                        if (Int32.TryParse(split2[0], out hour) && Int32.TryParse(split2[1], out minute) && Int32.TryParse(split2[2], out second))
                        {
                            // With an AM/PM marker 12 becomes 0 first, so 12 AM gives hour 0 and
                            // 12 PM gives 0 + 12 = 12; a 24-hour 12:30 stays 12.
                            if (hour == 12 && sdtSplit.Length > 2)
                            {
                                hour = 0;
                            }
                            if (sdtSplit.Length > 2 && sdtSplit[2] != null)
                            {
                                string amPm = sdtSplit[2];
                                if (amPm != null && amPm.Equals("PM"))
                                {
                                    hour = hour + 12;
                                }
                            }
                        }
                    }
                    int year, month, day;
                    // If any date part is not a number, the caller's defaultValue is kept. A date
                    // with fewer than three parts throws and ends in the catch.
                    if (Int32.TryParse(split[2], out year) && Int32.TryParse(split[0], out month) && Int32.TryParse(split[1], out day))
                    {
                        defaultValue = new DateTime(year, month, day, hour, minute, second);
                    }
                    
                }
                catch (Exception ex)
                {
                    defaultValue = new DateTime();
                }

            }
            return defaultValue;
        }
       public static DateTime SafeGetDateTime(this DbDataReader reader, string columnName, DateTime defaultValue = new DateTime())
        {
            int ordinal = reader.GetOrdinal(columnName);
            return SafeGetDateTime(reader, ordinal, defaultValue);
        }


        public static bool SafeGetBool(this DbDataReader reader, int columnIndex, bool defaultValue = false)
        {

            if (!reader.IsDBNull(columnIndex))
            {
                try
                {
                    // A bit column is read directly. For other column types GetBoolean throws, and
                    // the catch reads the value as text instead.
                    defaultValue = reader.GetBoolean(columnIndex);
                }
                catch (Exception ex)
                {
                    // On this path the caller's defaultValue is ignored. The trimmed text gives
                    // true if it contains Y or T in any case, or the digit 1. So "y", "True" and
                    // "1" give true, while "n", "0" and an empty string give false.
                    defaultValue = false;
                    string stringResult = reader.SafeGetString(columnIndex);
                    if (stringResult.Length > 0)
                    {
                        if (stringResult.ToUpper().Contains("Y") || stringResult.ToUpper().Contains("T") || stringResult.Contains("1"))
                        {
                            defaultValue = true;
                        }
                    }
                }
            }
            return defaultValue;
        }
        public static bool SafeGetBool(this DbDataReader reader, string columnName, bool defaultValue = false)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return SafeGetBool(reader, ordinal, defaultValue);
        }

        public static double SafeGetDouble(this DbDataReader reader, int columnIndex, double defaultValue = 0.0)
        {
            if (!reader.IsDBNull(columnIndex))
            {
                // As with SafeGetInt32, a non-null value that does not parse returns 0, not
                // defaultValue.
                double.TryParse(reader.GetValue(columnIndex).ToString(), out defaultValue);

            }
            return defaultValue;
        }
        public static double SafeGetDouble(this DbDataReader reader, string columnName, double defaultValue = 0.0)
        {
            int ordinal = reader.GetOrdinal(columnName);
            return SafeGetDouble(reader, ordinal, defaultValue);
        }

        /// <summary>
        /// Doubles each single quote so the result can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null value becomes an empty string.
        /// </summary>
        internal static string EscapeSqlLiteral(string value)
        {
            return (value == null) ? "" : value.Replace("'", "''");
        }

        internal static DateTime CollegeTermToDate(this object term)
        {
            DateTime dt = new DateTime();
            // Expects exactly six characters: a four-digit year followed by a two-digit code. Any
            // other length, or null, returns DateTime's default.
            if (term != null && term.ToString().Length == 6)
            {
                int month, year;
                int.TryParse(term.ToString().Substring(4, 2), out month);
                int.TryParse(term.ToString().Substring(0, 4), out year);
                // Codes 10, 15, 20 and 25 map to June, August, September and October of the year
                // before. Codes 30 and 35 map to January and March of the same year, and any other
                // code gives 1 January of year 1. Example: "202020" gives 1 September 2019.
                switch (month)
                {
                    case 10:
                        month = 6;
                        year = year - 1;
                        break;
                    case 15:
                        month = 8;
                        year = year - 1;
                        break;
                    case 20:
                        month = 9;
                        year = year - 1;
                        break;
                    case 25:
                        month = 10;
                        year = year - 1;
                        break;
                    case 30:
                        month = 1;
                        break;
                    case 35:
                        month = 3;
                        break;
                    default:
                        month = 1;
                        year = 1;
                        break;
                }
                // The day is always the first of the month.
                dt = new DateTime(year, month, 1);
            }
            return dt;
        }
    }
}
