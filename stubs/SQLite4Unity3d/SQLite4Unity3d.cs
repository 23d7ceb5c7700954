// SQLite4Unity3d names handing on to sqlite-net-pcl. Query<T> fills each row itself, by column
// name, because sqlite-net's own row setters cannot fill structs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SQLitePCL;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000,
    }

    public class SQLiteConnection : IDisposable
    {
        private readonly SQLite.SQLiteConnection inner;

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
        {
            inner = new SQLite.SQLiteConnection(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks);
        }

        public int Execute(string query, params object[] args) => inner.Execute(query, args);

        public T ExecuteScalar<T>(string query, params object[] args) => inner.ExecuteScalar<T>(query, args);

        public int InsertOrReplace(object obj) => inner.InsertOrReplace(obj);

        public void BeginTransaction() => inner.BeginTransaction();

        public void Commit() => inner.Commit();

        public void Dispose() => inner.Dispose();

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            var rows = new List<T>();
            lock (inner)
            {
                Check(raw.sqlite3_prepare_v2(inner.Handle, query, out var statement));
                try
                {
                    for (var i = 0; i < args.Length; i++) Bind(statement, i + 1, args[i]);
                    int result;
                    while ((result = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                    {
                        object row = new T();
                        for (var column = 0; column < raw.sqlite3_column_count(statement); column++)
                        {
                            var name = raw.sqlite3_column_name(statement, column).utf8_to_string();
                            // Columns are matched to public writable properties by name, ignoring
                            // case. Unlike sqlite-net's table mapping, this stub ignores [Column]
                            // names and [Ignore].
                            var property = typeof(T).GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                            if (property == null || !property.CanWrite) continue;
                            property.SetValue(row, Read(statement, column, property.PropertyType));
                        }
                        rows.Add((T)row);
                    }
                    if (result != raw.SQLITE_DONE) Check(result);
                }
                finally
                {
                    raw.sqlite3_finalize(statement);
                }
            }
            return rows;
        }

        private void Check(int result)
        {
            if (result != raw.SQLITE_OK) throw SQLite.SQLiteException.New((SQLite.SQLite3.Result)result, raw.sqlite3_errmsg(inner.Handle).utf8_to_string());
        }

        private static void Bind(sqlite3_stmt statement, int index, object value)
        {
            switch (value)
            {
                case null: raw.sqlite3_bind_null(statement, index); break;
                case string s: raw.sqlite3_bind_text(statement, index, s); break;
                case bool b: raw.sqlite3_bind_int64(statement, index, b ? 1 : 0); break;
                case int _:
                case long _:
                    raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value)); break;
                case float _:
                case double _:
                    raw.sqlite3_bind_double(statement, index, Convert.ToDouble(value)); break;
                // Other types, such as enums, byte[] and DateTime, are bound here as invariant
                // text. sqlite-net binds enums as integers and byte[] as a blob.
                default: raw.sqlite3_bind_text(statement, index, Convert.ToString(value, CultureInfo.InvariantCulture)); break;
            }
        }

        private static object Read(sqlite3_stmt statement, int column, Type type)
        {
            if (raw.sqlite3_column_type(statement, column) == raw.SQLITE_NULL) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return raw.sqlite3_column_text(statement, column).utf8_to_string();
            if (type == typeof(bool)) return raw.sqlite3_column_int64(statement, column) != 0;
            if (type == typeof(int)) return (int)raw.sqlite3_column_int64(statement, column);
            if (type == typeof(long)) return raw.sqlite3_column_int64(statement, column);
            if (type == typeof(float)) return (float)raw.sqlite3_column_double(statement, column);
            if (type == typeof(double)) return raw.sqlite3_column_double(statement, column);
            // Dates are always parsed from text, even when storeDateTimeAsTicks was set. In that
            // case sqlite-net reads stored ticks.
            if (type == typeof(DateTime))
                return DateTime.Parse(raw.sqlite3_column_text(statement, column).utf8_to_string(), CultureInfo.InvariantCulture);
            return Convert.ChangeType(raw.sqlite3_column_text(statement, column).utf8_to_string(), type, CultureInfo.InvariantCulture);
        }
    }
}
