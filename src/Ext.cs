/*
 * Adds schema helpers to IDbConnection. Column names are read through the SQL Server sp_columns
 * procedure. The existence checks and conditional column additions built on it take table and
 * field names from the OrmLite model definition of T. AddColumnIfNotExists and ColumnExists
 * resolve the table name and call TableHasColumn, which calls GetColumnNames; a column is added
 * only after that check.
 */
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System;

public static class Ext
{
    public static List<string> GetColumnNames(this IDbConnection db, string tableName)
    {
        List<string> columns = new List<string>();
        using (var cmd = db.CreateCommand())
        {
            cmd.CommandText = "exec sp_columns @table_name";
            var tableParam = cmd.CreateParameter();
            tableParam.ParameterName = "@table_name";
            tableParam.Value = tableName;
            cmd.Parameters.Add(tableParam);

            // sp_columns returns one row per column, and the COLUMN_NAME of each row is collected
            // in result order.
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                int ordinal = reader.GetOrdinal("COLUMN_NAME");
                columns.Add(reader.GetString(ordinal));
            }

            reader.Close();
        }
        return columns;
    }

    public static void AddColumnIfNotExists<T>(this IDbConnection db, FieldDefinition fd)
    {
        var model = ModelDefinition<T>.Definition;

        if (db.TableHasColumn(model.ModelName, fd.FieldName))
            return;

        db.AddColumn(typeof(T), fd);
    }

    ///Ao fornecer um Model, pode também definir os parâmetros ..lenght, ..nullable e o ..defaultvalue
    public static bool AddColumnIfNotExists<T>(this IDbConnection db, Expression<Func<T, object>> field, int? lenght = null, string defaultValue = "", bool isNullable = true)
    {
        var model = ModelDefinition<T>.Definition;
        var fd = model.GetFieldDefinition<T>(field);

        // An empty defaultValue or a null length leaves the model's own setting unchanged.
        if (!string.IsNullOrEmpty(defaultValue))
            fd.DefaultValue = defaultValue;

        if (lenght != null)
            fd.FieldLength = lenght;

        // Nullability is overridden unless the field is both primary key and unique.
        if (!fd.IsPrimaryKey || !fd.IsUnique)
            fd.IsNullable = isNullable;

        // Returns false when the column already exists and true after adding it, so callers can
        // tell whether the schema changed.
        if (db.TableHasColumn(model.ModelName, fd.FieldName))
            return false;

        db.AddColumn(typeof(T), fd);

        return true;
    }

    /// <summary>
    /// The true flag makes any call to this method a compile error.
    /// </summary>
    [Obsolete("Isto não funciona pq não coloca a parte da Column- fica só drop 'campo'",true)]
    public static void DropColumnIfExists<T>(this IDbConnection db, string fd)
    {
        if (!db.ColumnExists<T>(fd))
            return;

        db.DropColumn(typeof(T), fd);
    }

    public static bool TableHasColumn(this IDbConnection db, string tableName, string columnName)
    {
        var columns = db.GetColumnNames(tableName);
        // List.Contains uses an exact string match, so the column name must match in case as well.
        return columns.Contains(columnName);
    }

    public static bool ColumnExists<T>(this IDbConnection db, string fd)
    {
        var model = ModelDefinition<T>.Definition;
        
        return db.TableHasColumn(model.ModelName, fd);
    }

}
