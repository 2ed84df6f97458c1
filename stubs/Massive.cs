// Stand-in for the Massive micro-ORM (namespace dravavio.Massive): only DynamicModel.Query and the
// ToDataTable that General calls, reading through the named connection string's provider.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;

namespace dravavio.Massive
{
    public class DynamicModel
    {
        private readonly ConnectionStringSettings settings;

        public DynamicModel(string connectionStringName, string tableName = "")
        {
            settings = ConfigurationManager.ConnectionStrings[connectionStringName];
        }

        /// <summary>Runs the query and returns each row as an ExpandoObject of column name and value.</summary>
        public IEnumerable<dynamic> Query(string sql)
        {
            var rows = new List<dynamic>();
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            using (DbConnection conn = factory.CreateConnection())
            {
                conn.ConnectionString = settings.ConnectionString;
                conn.Open();
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        IDictionary<string, object> row = new ExpandoObject();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>Turns Query's rows into a DataTable; a column takes the type of its first non-null value.</summary>
        public static DataTable ToDataTable(this IEnumerable<dynamic> rows)
        {
            var table = new DataTable();
            var dictionaries = rows.Cast<IDictionary<string, object>>().ToList();
            if (dictionaries.Count == 0)
            {
                return table;
            }
            foreach (string name in dictionaries[0].Keys)
            {
                object first = dictionaries.Select(d => d[name]).FirstOrDefault(v => v != null && v != DBNull.Value);
                table.Columns.Add(name, first == null ? typeof(string) : first.GetType());
            }
            foreach (var row in dictionaries)
            {
                table.Rows.Add(row.Values.ToArray());
            }
            return table;
        }
    }
}
