using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;

namespace dravavio.Entity
{
    public class Utility
    {
        /// <summary>
        /// Logger and connection string are shared by every static helper in this class. The
        /// connection string is read once, when the type is first used.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["CaseManaConnectionString"].ToString();

        /// <summary>
        /// Executes SQL UPDATE, INSERT or DELETE statements
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <returns>Number of records affected</returns>
        public static int ExecuteNonQuery(string query)
        {
            // An empty parameter array lets both overloads share one code path.
            return ExecuteNonQuery(query, new SqlParameter[0]);
        }

        /// <summary>
        /// Executes parameterized SQL UPDATE, INSERT or DELETE statements
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <param name="parameters">Values for the query's parameters</param>
        /// <returns>Number of records affected</returns>
        public static int ExecuteNonQuery(string query, params SqlParameter[] parameters)
        {
            // Each call opens its own connection and closes it before returning, so calls do not
            // share transactions.
            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(query, conn);
            // Return codes: -1 is the starting value, -2 means the command threw, and 0 or more is
            // the driver's affected-row count.
            int numAffected = -1; // less than 0 == error;

            // A null array is skipped because AddRange would not accept it.
            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }

            try
            {
                conn.Open();
                numAffected = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // -2 is set only here, so callers can tell a thrown failure apart from a statement
                // that touched no rows.
                numAffected = -2; // update failure code
                log.Error("SQL Error", ex);
                log.Error(query);
            }

            // The connection is closed after the try block rather than in a finally. Exceptions
            // are already caught above, so this line is still reached.
            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }

            return numAffected;
        }

        /// <summary>
        /// Execute SQL SELECT statements that return a single value
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <returns>Object to be cast to appropriate type</returns>
        public static object ExecuteScalar(string query)
        {
            return ExecuteScalar(query, new SqlParameter[0]);
        }

        /// <summary>
        /// Execute parameterized SQL SELECT statements that return a single value
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <param name="parameters">Values for the query's parameters</param>
        /// <returns>Object to be cast to appropriate type</returns>
        public static object ExecuteScalar(string query, params SqlParameter[] parameters)
        {
            // Same connection lifetime as ExecuteNonQuery. One connection is opened and closed for
            // each call.
            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(query, conn);
            // On a thrown error null is returned, as when the query finds no rows. When the first
            // cell is SQL NULL, it gives DBNull.Value, and its ToString() is an empty string.
            object scalarValue = null;

            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }

            try
            {
                conn.Open();
                scalarValue = cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                log.Error("SQL Error", ex);
                log.Error(query);
            }

            if (conn.State.ToString() == "Open")
            {
                conn.Close();
            }

            return scalarValue;
        }

        /// <summary>
        /// Execute SQL SELECT statements that return a single Int32 value in the first cell
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <returns>Integer cast of object</returns>
        public static int ExecuteScalarInt32(string query)
        {
            int intValue;
            object scalarValue = ExecuteScalar(query);

            // A failed query, a null or a non-numeric cell yields -1. A NULL cell also yields -1,
            // since its empty string does not parse.
            if (scalarValue == null || !int.TryParse(scalarValue.ToString(), out intValue))
            {
                intValue = -1; // less than 0 == error;
            }

            return intValue;
        }

        /// <summary>
        /// Execute SQL SELECT statements that return a single string value in the first cell
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <returns>String v of object</returns>
        public static string ExecuteScalarString(string query)
        {
            string retVal;
            object scalarValue = ExecuteScalar(query);

            // No row and a failed query give an empty string.
            if (scalarValue == null)
            {
                retVal = "";
            }
            else
            {
                retVal = scalarValue.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Execute SQL SELECT statements that return a single bool value (0 or 1) in the first cell
        /// </summary>
        /// <param name="query">SQL query string</param>
        /// <returns>T/F, false for errors</returns>
        public static bool ExecuteScalarBoolean(string query)
        {
            string bit = ExecuteScalarString(query);

            // Only "1" or a bit column's "True" returns true; an error or no row returns false.
            return (bit.Equals("1") || bit.Equals("True"));
        }

        /// <summary>
        /// The caller owns the returned command and must open and close its connection with the two
        /// helpers below.
        /// </summary>
        internal static SqlCommand GetSqlCommand(string query)
        {
            SqlConnection conn;

            conn = new SqlConnection(connectionString);

            return new SqlCommand(query, conn);
        }

        internal static void OpenSqlCommand(SqlCommand cmd)
        {
            if (cmd.Connection.State.ToString() != "Open")
            {
                cmd.Connection.Open();
            }
        }

        internal static void CloseSqlCommand(SqlCommand cmd)
        {
            if (cmd.Connection.State.ToString() == "Open")
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Converts a database table to a csv string
        /// </summary>
        /// <param name="tableName">Name of the table to export to csv</param>
        /// <returns>The table's contents as a formatted csv string</returns>
        internal static string FormatTableToCsv(string tableName)
        {
            // Rows end with the two characters carriage return then line feed, built from these
            // two constants.
            char CARRIAGE_RETURN = '\r';
            char LINE_FEED = '\n';

            string csv_output = "";
            // The table name is concatenated straight into the statement, so it must be a valid
            // table identifier.
            string sql = "SELECT * FROM " + tableName;

            SqlCommand cmd = GetSqlCommand(sql);
            cmd.CommandType = CommandType.Text;

            SqlDataReader sqlReader = null;

            try
            {
                cmd.Connection.Open();
                sqlReader = cmd.ExecuteReader();

                // The first schema column holds the column name, so this loop writes the header
                // row in column order.
                DataTable schemaTable = sqlReader.GetSchemaTable();
                foreach (DataRow myField in schemaTable.AsEnumerable())
                {
                    csv_output += myField.ItemArray[0].ToString() + ", ";
                }

                // Removes the trailing ", " before the line ending. With no columns the string is
                // empty, Substring throws, and the catch passes the error on.
                csv_output = csv_output.Substring(0, csv_output.Length - 2) + CARRIAGE_RETURN + LINE_FEED;
                while (sqlReader.Read())
                {
                    for (int i = 0; i < sqlReader.VisibleFieldCount; i++)
                    {
                        // Values are not quoted or escaped. A comma inside a value shifts the
                        // columns that follow it.
                        csv_output += sqlReader.GetValue(i).ToString() + ", ";
                    }

                    csv_output = csv_output.Substring(0, csv_output.Length - 2) + CARRIAGE_RETURN + LINE_FEED;
                }
            }
            catch (Exception ex)
            {
                // On failure the error is passed on, so no partial CSV is returned.
                log.Error("SQL Data Reader Error", ex);
                throw;
            }
            finally
            {
                CloseSqlCommand(cmd);
            }

            return csv_output;
        }

        /// <summary>
        /// Converts a datatable to a csv file
        /// </summary>
        /// <param name="dtTable">The datatable to export to csv</param>
        /// <param name="filename">The name of the downloaded file, without extension</param>
        /// <returns>Exports a csv file back to the client</returns>
        public static void ExportDataTableToCsv(DataTable dtTable, string filename)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.Buffer = true;
            // The file name goes into the header as given and ".csv" is appended.
            response.AddHeader("content-disposition", "attachment;fileName=" + filename + ".csv");
            response.Charset = "";
            response.ContentType = "application/text";

            StringBuilder sb = new StringBuilder();
            // A table with no columns produces an empty download.
            if (dtTable.Columns.Count > 0)
            {
                foreach (DataColumn dc in dtTable.Columns)
                {
                    // Every line, header included, ends with a trailing comma before CRLF. For
                    // example, columns A and B give "A,B,".
                    sb.Append(dc.ColumnName + ',');
                }
                sb.Append("\r\n");
                foreach (DataRow dr in dtTable.Rows)
                {
                    foreach (DataColumn dc in dtTable.Columns)
                    {
                        // Commas are removed from values, not quoted, so "1,000" is exported as
                        // 1000.
                        sb.Append(dr[dc].ToString().Replace(",", "") + ',');
                    }
                    sb.Append("\r\n");
                }
            }
            response.Output.Write(sb.ToString());
            response.Flush();
            // Response.End aborts the thread to finish the request, so no code placed after this
            // call runs.
            response.End();
        }

        /// <summary>
        /// Converts a datatable to a excel file
        /// </summary>
        /// <param name="dt">The datatable to export to excel</param>
        /// <param name="filename">The worksheet name and the name of the downloaded file, without extension</param>
        /// <returns>Exports an xlsx file back to the client</returns>
        public static void ExportDataTableToExcel(DataTable dt, string filename)
        {
            HttpResponse response = HttpContext.Current.Response;
            OfficeOpenXml.ExcelPackage pck = new OfficeOpenXml.ExcelPackage();
            // The file name is also used as the sheet name, so it must be valid as an Excel
            // worksheet name.
            OfficeOpenXml.ExcelWorksheet ws = pck.Workbook.Worksheets.Add(filename); //Worksheet name
            int iCol = dt.Columns.Count;
            int iRow = dt.Rows.Count;

            // EPPlus cells are 1-based. Row 1 holds the headers, and data row i goes to sheet row
            // i + 1.
            for (int k = 1; k <= iCol; k++)
            {
                ws.Cells[1, k].Value = dt.Columns[k - 1].ColumnName;
            }
            for (int i = 1; i <= iRow; i++)
            {
                for (int j = 0; j < iCol; j++)
                {
                    // Values are stored with their .NET type, unlike the CSV export, which turns
                    // everything into stripped strings.
                    ws.Cells[i + 1, j + 1].Value = dt.Rows[i - 1][j];
                }
            }

            // download file
            using (var memoryStream = new System.IO.MemoryStream())
            {
                response.Clear();
                response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                response.AddHeader("content-disposition", "attachment;  filename=" + filename + ".xlsx");
                pck.SaveAs(memoryStream);
                // The bytes are taken from the package itself with GetAsByteArray. The memory
                // stream filled just above is not written to the response.
                response.BinaryWrite(pck.GetAsByteArray());
                response.Flush();
                // SuppressContent plus CompleteRequest ends the response without the thread abort
                // that Response.End causes.
                response.SuppressContent = true;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
            }
            pck.Dispose();
        }
    }
}
