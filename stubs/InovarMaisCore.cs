// Stand-in for InovarMais.Core, the maker's library that no registry serves: the members the
// module calls. SQL runs its queries on the SQL Server stand-in (SqlServer.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using InovarMais.Core.Shared;
using Microsoft.Data.Sqlite;
using Stubs.SqlServer;

namespace InovarMais.Core.Shared
{
    public enum BdItem
    {
        ADMIN,
        MiniCentralMatricula
    }

    /// <summary>The format of a report sent to the user.</summary>
    public enum DownloadContentType
    {
    }
}

namespace InovarMais.Core
{
    public static class SQL
    {
        static readonly Dictionary<BdItem, string> connectionStrings = new Dictionary<BdItem, string>();

        public static readonly IDataParameter[] EmptyParam = new IDataParameter[0];

        public static void SetConnectionString(BdItem bd, string connectionString)
        {
            connectionStrings[bd] = connectionString;
        }

        public static IDataParameter Parameter(string name, object value)
        {
            return new SqliteParameter(name, value ?? DBNull.Value);
        }

        /// <summary>Runs a query and returns its rows.</summary>
        public static DataTable Q(BdItem bd, string sql, params IDataParameter[] parameters)
        {
            return connectionStrings[bd].Q(sql, parameters);
        }

        public static DataTable Q(this string connectionString, string sql, params IDataParameter[] parameters)
        {
            using (var db = new SqlServerConnection(connectionString))
            {
                db.Open();
                using (var cmd = Command(db, sql, parameters))
                using (var reader = cmd.ExecuteReader())
                {
                    var dt = new DataTable();
                    dt.Load(reader);
                    return dt;
                }
            }
        }

        /// <summary>Runs a statement and returns the number of rows it changed.</summary>
        public static int X(BdItem bd, string sql, params IDataParameter[] parameters)
        {
            using (var db = new SqlServerConnection(connectionStrings[bd]))
            {
                db.Open();
                using (var cmd = Command(db, sql, parameters))
                    return cmd.ExecuteNonQuery();
            }
        }

        static SqliteCommand Command(SqliteConnection db, string sql, IDataParameter[] parameters)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var p in parameters)
                cmd.Parameters.Add(p);
            return cmd;
        }
    }

    public static class TextSimilarity
    {
        /// <summary>Similarity from 0 to 1 by the Levenshtein distance: 1 for equal texts.</summary>
        public static double LevenshteinDistance(string a, string b)
        {
            if (a.Length == 0 && b.Length == 0)
                return 1;
            var d = new int[a.Length + 1, b.Length + 1];
            for (int i = 0; i <= a.Length; i++) d[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) d[0, j] = j;
            for (int i = 1; i <= a.Length; i++)
                for (int j = 1; j <= b.Length; j++)
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
            return 1.0 - (double)d[a.Length, b.Length] / Math.Max(a.Length, b.Length);
        }
    }

    /// <summary>Deep copy of an object graph through its public read-write properties.</summary>
    internal static class DeepCopy
    {
        public static object Copy(object source)
        {
            return Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null || source is string || source.GetType().IsValueType)
                return source;
            if (copies.TryGetValue(source, out var done))
                return done;
            var type = source.GetType();
            if (source is Array array)
            {
                var copyArray = Array.CreateInstance(type.GetElementType(), array.Length);
                copies[source] = copyArray;
                for (int i = 0; i < array.Length; i++)
                    copyArray.SetValue(Copy(array.GetValue(i), copies), i);
                return copyArray;
            }
            var copy = Activator.CreateInstance(type, true);
            copies[source] = copy;
            if (source is IDictionary dictionary)
            {
                foreach (DictionaryEntry e in dictionary)
                    ((IDictionary)copy)[Copy(e.Key, copies)] = Copy(e.Value, copies);
            }
            else if (source is IList list)
            {
                foreach (var item in list)
                    ((IList)copy).Add(Copy(item, copies));
            }
            else
            {
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                        p.SetValue(copy, Copy(p.GetValue(source), copies));
            }
            return copy;
        }
    }
}

namespace InovarMais.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsIn<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        /// <summary>The text without its diacritics: "Cartão" gives "Cartao".</summary>
        public static string StripAccents(this string text)
        {
            var sb = new StringBuilder();
            foreach (var ch in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                    sb.Append(ch);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static T DeepClone<T>(this T source)
        {
            return (T)DeepCopy.Copy(source);
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static class DataExtensions
    {
        /// <summary>The cell as text; "" for a missing column or an empty cell.</summary>
        public static string Try(this DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row[column] is DBNull)
                return "";
            return Convert.ToString(row[column], CultureInfo.InvariantCulture);
        }

        /// <summary>The cell converted to T; the default for a missing, empty or unconvertible cell.</summary>
        public static T Try<T>(this DataRow row, string column, T defaultValue)
        {
            var text = row.Try(column);
            if (text == "")
                return defaultValue;
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>The first cell of the first row converted to T; the default when there is none.</summary>
        public static T FirstCell<T>(this DataTable table, T defaultValue)
        {
            if (table.Rows.Count == 0 || table.Columns.Count == 0 || table.Rows[0][0] is DBNull)
                return defaultValue;
            return (T)Convert.ChangeType(table.Rows[0][0], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

namespace InovarMais.Core.Extensions.Collections
{
    public static class DictionaryExtensions
    {
        public static TValue Try<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
