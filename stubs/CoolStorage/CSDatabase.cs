// Replacement for Vici.CoolStorage, which no reachable registry serves. Only the members the
// program calls, handing the SQL on to Debian's Mono.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mono.Data.Sqlite;

namespace Vici.CoolStorage
{
    public abstract class CSDataProvider
    {
        public abstract string ConnectionString { get; }
    }

    public class CSDataProviderSQLite : CSDataProvider
    {
        private readonly string connectionString;

        public CSDataProviderSQLite(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
        }
    }

    public static class CSConfig
    {
        private static volatile CSDataProvider db;

        /// <summary>
        /// Later calls go to this provider's database.
        /// </summary>
        public static void SetDB(CSDataProvider provider)
        {
            db = provider;
        }

        internal static CSDataProvider DB
        {
            get
            {
                if (db == null)
                {
                    throw new InvalidOperationException("No database set: call CSConfig.SetDB first.");
                }
                return db;
            }
        }
    }

    /// <summary>
    /// Each call opens its own connection, so calls from several threads do not share state.
    /// Parameters come as name/value pairs: "@key", value, "@other", value.
    /// </summary>
    public static class CSDatabase
    {
        public static T[] RunQuery<T>(string sql, params object[] parameters)
        {
            var rows = new List<T>();
            Run(sql, parameters, command =>
            {
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(ReadRow<T>(reader));
                    }
                }
            });
            return rows.ToArray();
        }

        /// <summary>
        /// The first row, or default(T) when there is none.
        /// </summary>
        public static T RunSingleQuery<T>(string sql, params object[] parameters)
        {
            var rows = RunQuery<T>(sql, parameters);
            return rows.Length > 0 ? rows[0] : default(T);
        }

        public static int ExecuteNonQuery(string sql, params object[] parameters)
        {
            int count = 0;
            Run(sql, parameters, command => count = command.ExecuteNonQuery());
            return count;
        }

        /// <summary>
        /// The first column of the first row, or default(T) when there is no row or it is NULL.
        /// </summary>
        public static T GetScalar<T>(string sql, params object[] parameters)
        {
            object value = null;
            Run(sql, parameters, command => value = command.ExecuteScalar());
            return value == null || value is DBNull ? default(T) : (T)ConvertTo(value, typeof(T));
        }

        private static void Run(string sql, object[] parameters, Action<SqliteCommand> action)
        {
            using (var connection = new SqliteConnection(CSConfig.DB.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i + 1 < parameters.Length; i += 2)
                    {
                        command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                    }
                    action(command);
                }
            }
        }

        /// <summary>
        /// A primitive or string T takes the first column. Otherwise each column fills the public
        /// field of the same name (exact case first, else ignoring case); NULL leaves the field.
        /// </summary>
        private static T ReadRow<T>(SqliteDataReader reader)
        {
            Type type = typeof(T);
            if (type.IsPrimitive || type == typeof(string))
            {
                return reader.IsDBNull(0) ? default(T) : (T)ConvertTo(reader.GetValue(0), type);
            }
            if (type == typeof(object))
            {
                return (T)(reader.IsDBNull(0) ? null : reader.GetValue(0));
            }

            var row = (T)Activator.CreateInstance(type, true);
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            for (int column = 0; column < reader.FieldCount; column++)
            {
                if (reader.IsDBNull(column))
                {
                    continue;
                }
                string name = reader.GetName(column);
                FieldInfo field = Array.Find(fields, f => f.Name == name)
                                  ?? Array.Find(fields, f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
                if (field != null)
                {
                    field.SetValue(row, ConvertTo(reader.GetValue(column), field.FieldType));
                }
            }
            return row;
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
