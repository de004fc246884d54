// Stand-in for ServiceStack.OrmLite, which no registry here serves: the attributes and the
// IDbConnection operations that the module calls, over the SQL Server stand-in (SqlServer.cs).
// Table name is [Alias]; [Schema] is ignored. Values go as parameters; lists and other types are
// kept as JSON text (ServiceStack.Text). A predicate is compiled and applied to the rows read.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Reflection;
using ServiceStack.DataAnnotations;
using ServiceStack.Text;
using Stubs.SqlServer;

namespace ServiceStack.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class AliasAttribute : Attribute
    {
        public AliasAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SchemaAttribute : Attribute
    {
        public SchemaAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(Type defaultType, string defaultValue) { DefaultType = defaultType; DefaultValue = defaultValue; }
        public Type DefaultType { get; set; }
        public string DefaultValue { get; set; }
    }
}

namespace ServiceStack.OrmLite
{
    public interface IOrmLiteDialectProvider
    {
        IDbConnection CreateConnection(string connectionString);
    }

    public static class SqlServerDialect
    {
        public static readonly IOrmLiteDialectProvider Provider = new SqlServerOrmLiteDialectProvider();
    }

    /// <summary>Opens the SQL Server stand-in.</summary>
    public class SqlServerOrmLiteDialectProvider : IOrmLiteDialectProvider
    {
        public IDbConnection CreateConnection(string connectionString)
        {
            return new SqlServerConnection(connectionString);
        }
    }

    public class OrmLiteConnectionFactory
    {
        private readonly string connectionString;
        private readonly IOrmLiteDialectProvider dialectProvider;

        public OrmLiteConnectionFactory(string connectionString, IOrmLiteDialectProvider dialectProvider)
        {
            this.connectionString = connectionString;
            this.dialectProvider = dialectProvider;
        }

        public IDbConnection OpenDbConnection()
        {
            var db = dialectProvider.CreateConnection(connectionString);
            db.Open();
            return db;
        }
    }

    public class FieldDefinition
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public Type FieldType { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }
        public bool IsUnique { get; set; }
        public bool IsNullable { get; set; }
        public int? FieldLength { get; set; }
        public string DefaultValue { get; set; }
    }

    public class ModelDefinition
    {
        public string Name { get; set; }
        public string ModelName { get; set; }
        public List<FieldDefinition> FieldDefinitions { get; set; }
        public FieldDefinition PrimaryKey { get; set; }

        public FieldDefinition GetFieldDefinition<T>(Expression<Func<T, object>> field)
        {
            var body = field.Body is UnaryExpression u ? u.Operand : field.Body;
            var name = ((MemberExpression)body).Member.Name;
            return FieldDefinitions.First(x => x.Name == name);
        }

        internal static ModelDefinition For(Type type)
        {
            var fields = new List<FieldDefinition>();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!p.CanRead || !p.CanWrite || p.GetCustomAttribute<IgnoreAttribute>() != null)
                    continue;
                // In this stub only a property named exactly Id becomes the key, while OrmLite
                // makes the first property the key when none has that name. int? also counts as
                // not nullable here, because Nullable<T> is a value type, where OrmLite treats it
                // as nullable.
                fields.Add(new FieldDefinition
                {
                    Name = p.Name,
                    FieldName = p.GetCustomAttribute<AliasAttribute>()?.Name ?? p.Name,
                    FieldType = p.PropertyType,
                    PropertyInfo = p,
                    IsPrimaryKey = p.Name == "Id",
                    AutoIncrement = p.GetCustomAttribute<AutoIncrementAttribute>() != null,
                    IsNullable = !p.PropertyType.IsValueType,
                    DefaultValue = p.GetCustomAttribute<DefaultAttribute>()?.DefaultValue
                });
            }
            return new ModelDefinition
            {
                Name = type.Name,
                ModelName = type.GetCustomAttribute<AliasAttribute>()?.Name ?? type.Name,
                FieldDefinitions = fields,
                PrimaryKey = fields.FirstOrDefault(x => x.IsPrimaryKey)
            };
        }
    }

    public static class ModelDefinition<T>
    {
        public static readonly ModelDefinition Definition = ModelDefinition.For(typeof(T));
    }

    public static class OrmLiteExtensions
    {
        public static void CreateTable<T>(this IDbConnection db)
        {
            var model = ModelDefinition<T>.Definition;
            var columns = model.FieldDefinitions.Select(ColumnDefinition);
            db.ExecuteSql($"create table if not exists [{model.ModelName}] ({string.Join(", ", columns)})");
        }

        public static void AddColumn(this IDbConnection db, Type modelType, FieldDefinition fieldDef)
        {
            db.ExecuteSql($"alter table [{ModelDefinition.For(modelType).ModelName}] add column {ColumnDefinition(fieldDef)}");
        }

        public static void DropColumn(this IDbConnection db, Type modelType, string columnName)
        {
            db.ExecuteSql($"alter table [{ModelDefinition.For(modelType).ModelName}] drop column [{columnName}]");
        }

        public static List<T> Select<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            var rows = db.SqlList<T>($"select * from [{ModelDefinition<T>.Definition.ModelName}]");
            return rows.Where(predicate.Compile()).ToList();
        }

        public static T FirstOrDefault<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            return db.Select(predicate).FirstOrDefault();
        }

        public static T GetById<T>(this IDbConnection db, object idValue)
        {
            var model = ModelDefinition<T>.Definition;
            return db.SqlList<T>($"select * from [{model.ModelName}] where [{model.PrimaryKey.FieldName}] = @p0", idValue).FirstOrDefault();
        }

        /// <summary>Key 0 inserts and sets the key on the object; any other key updates that row.</summary>
        public static bool Save<T>(this IDbConnection db, T obj)
        {
            var model = ModelDefinition<T>.Definition;
            var key = model.PrimaryKey;
            var keyValue = Convert.ToInt64(key.PropertyInfo.GetValue(obj));
            var fields = model.FieldDefinitions.Where(x => !x.IsPrimaryKey).ToList();
            var values = fields.Select(x => ToDbValue(x.PropertyInfo.GetValue(obj))).ToList();
            // In this stub a nonzero key always updates, so an object whose key matches no row
            // changes nothing and Save returns false. OrmLite's Save looks the row up first and
            // inserts it when it is missing, returning true.
            if (keyValue == 0)
            {
                var names = string.Join(", ", fields.Select(x => $"[{x.FieldName}]"));
                var parameters = string.Join(", ", fields.Select((x, i) => "@p" + i));
                db.ExecuteSql($"insert into [{model.ModelName}] ({names}) values ({parameters})", values.ToArray());
                var id = db.GetScalar<long>("select last_insert_rowid()");
                key.PropertyInfo.SetValue(obj, Convert.ChangeType(id, key.FieldType));
                return true;
            }
            var sets = string.Join(", ", fields.Select((x, i) => $"[{x.FieldName}] = @p{i}"));
            values.Add(keyValue);
            db.ExecuteSql($"update [{model.ModelName}] set {sets} where [{key.FieldName}] = @p{fields.Count}", values.ToArray());
            return false;
        }

        public static int Delete<T>(this IDbConnection db, T obj)
        {
            var model = ModelDefinition<T>.Definition;
            return db.ExecuteSql($"delete from [{model.ModelName}] where [{model.PrimaryKey.FieldName}] = @p0", model.PrimaryKey.PropertyInfo.GetValue(obj));
        }

        public static int Delete<T>(this IDbConnection db, Expression<Func<T, bool>> predicate)
        {
            return db.Select(predicate).Sum(x => db.Delete(x));
        }

        public static int ExecuteSql(this IDbConnection db, string sql)
        {
            return db.ExecuteSql(sql, new object[0]);
        }

        public static T GetScalar<T>(this IDbConnection db, string sql)
        {
            using (var cmd = CreateCommand(db, sql, new object[0]))
                return (T)FromDbValue(cmd.ExecuteScalar(), typeof(T));
        }

        /// <summary>Maps each row's columns to the properties of T by name, ignoring case.</summary>
        public static List<T> SqlList<T>(this IDbConnection db, string sql)
        {
            return db.SqlList<T>(sql, new object[0]);
        }

        static List<T> SqlList<T>(this IDbConnection db, string sql, params object[] values)
        {
            // Columns are matched to property names only, so a property with [Alias] whose column
            // name differs keeps its default value. OrmLite fills such properties from their
            // aliased column.
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanWrite && x.GetCustomAttribute<IgnoreAttribute>() == null)
                .ToDictionary(x => x.Name, StringComparer.OrdinalIgnoreCase);
            var list = new List<T>();
            using (var cmd = CreateCommand(db, sql, values))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = (T)Activator.CreateInstance(typeof(T), true);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var value = reader.GetValue(i);
                        if (value is DBNull || !properties.TryGetValue(reader.GetName(i), out var property))
                            continue;
                        property.SetValue(row, FromDbValue(value, property.PropertyType));
                    }
                    list.Add(row);
                }
            }
            return list;
        }

        static int ExecuteSql(this IDbConnection db, string sql, params object[] values)
        {
            using (var cmd = CreateCommand(db, sql, values))
                return cmd.ExecuteNonQuery();
        }

        static IDbCommand CreateCommand(IDbConnection db, string sql, object[] values)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        /// <summary>
        /// This stub produces only INTEGER, DATETIME and TEXT, so int? and other types become TEXT.
        /// It never adds NOT NULL, UNIQUE or a length, while OrmLite makes columns of non-nullable
        /// value types NOT NULL.
        /// </summary>
        static string ColumnDefinition(FieldDefinition fd)
        {
            var type = fd.FieldType;
            string sqlType = "TEXT";
            if (type == typeof(int) || type == typeof(long) || type == typeof(bool))
                sqlType = "INTEGER";
            else if (type == typeof(DateTime))
                sqlType = "DATETIME";
            var column = $"[{fd.FieldName}] {sqlType}";
            if (fd.IsPrimaryKey)
                column += fd.AutoIncrement ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
            if (!string.IsNullOrEmpty(fd.DefaultValue))
                column += " DEFAULT " + fd.DefaultValue;
            return column;
        }

        static object ToDbValue(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case string s: return s;
                case bool b: return b ? 1 : 0;
                case int or long: return value;
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case BigInteger n: return n.ToString(CultureInfo.InvariantCulture);
                default: return JsonSerializer.SerializeToString(value, value.GetType());
            }
        }

        static object FromDbValue(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime))
                return value is DateTime d ? d : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (type == typeof(BigInteger))
                return BigInteger.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            if (type.IsPrimitive)
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return JsonSerializer.DeserializeFromString(Convert.ToString(value, CultureInfo.InvariantCulture), type);
        }
    }
}
