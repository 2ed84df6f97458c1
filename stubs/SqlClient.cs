// Stand-in for SQL Server's System.Data.SqlClient: SQL Server can't be had here, so these classes,
// compiled into dravavio, take the place of System.Data's and hand each call to SQLite through
// Mono.Data.Sqlite. Only the members the application calls are here; System.Data's own
// SqlParameter is kept. T-SQL functions that the given SQL uses are registered as SQLite functions.
using System.Collections;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public SqlConnection(string connectionString)
        {
            Inner = new SqliteConnection(connectionString);
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class SqlCommand : IDisposable
    {
        private readonly SqliteCommand inner;

        public SqlCommand(string cmdText, SqlConnection connection)
        {
            Connection = connection;
            inner = new SqliteCommand(cmdText, connection.Inner);
            Parameters = new SqlParameterCollection(inner.Parameters);
        }

        public SqlConnection Connection { get; private set; }
        public SqlParameterCollection Parameters { get; private set; }
        /// <summary>
        /// CommandType is stored and never used, so StoredProcedure runs the text as plain SQL,
        /// unlike SqlClient, which calls the procedure.
        /// </summary>
        public CommandType CommandType { get; set; }

        public string CommandText
        {
            get { return inner.CommandText; }
            set { inner.CommandText = value; }
        }

        public int ExecuteNonQuery()
        {
            return inner.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return inner.ExecuteScalar();
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(inner.ExecuteReader());
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }

    public class SqlParameterCollection
    {
        private readonly SqliteParameterCollection inner;

        internal SqlParameterCollection(SqliteParameterCollection inner)
        {
            this.inner = inner;
        }

        public SqlParameter Add(SqlParameter parameter)
        {
            // Name and value are copied when the parameter is added. Later changes to the
            // SqlParameter never reach the command, unlike SqlClient. A null value is sent as
            // DBNull, where SqlClient fails with the parameter not supplied.
            inner.Add(new SqliteParameter(parameter.ParameterName, parameter.Value ?? DBNull.Value));
            return parameter;
        }

        public void AddRange(SqlParameter[] parameters)
        {
            foreach (SqlParameter parameter in parameters)
            {
                Add(parameter);
            }
        }

        public SqlParameter AddWithValue(string parameterName, object value)
        {
            return Add(new SqlParameter(parameterName, value));
        }
    }

    public class SqlDataReader : DbDataReader
    {
        private readonly SqliteDataReader inner;

        internal SqlDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public override object this[int ordinal] { get { return inner[ordinal]; } }
        public override object this[string name] { get { return inner[name]; } }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        /// <summary>
        /// Converts any value, such as a long or a numeric string, where SqlClient throws
        /// InvalidCastException unless the column is already an int.
        /// </summary>
        public override int GetInt32(int ordinal) { return Convert.ToInt32(inner.GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool NextResult() { return inner.NextResult(); }
        public override bool Read() { return inner.Read(); }
        public override void Close() { inner.Close(); }
    }

    /// <summary>T-SQL's GETDATE(): the local date and time, as SQL Server gives it.</summary>
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // Returns text to the second, unlike SQL Server's datetime with fractional seconds.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
