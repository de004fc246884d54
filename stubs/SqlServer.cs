// Stand-in for SQL Server, which can't be had here: a SQLite database (Microsoft.Data.Sqlite)
// that also answers the two SQL Server-only statements the module runs, "exec sp_columns" and
// INFORMATION_SCHEMA.COLUMNS. All other SQL passes to SQLite as written.
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    public class SqlServerConnection : SqliteConnection
    {
        public SqlServerConnection(string connectionString) : base(connectionString)
        {
        }

        public override SqliteCommand CreateCommand()
        {
            return new SqlServerCommand { Connection = this, CommandTimeout = DefaultTimeout, Transaction = Transaction };
        }
    }

    public class SqlServerCommand : SqliteCommand
    {
        const string ColunasDoEsquema =
            "with INFORMATION_SCHEMA_COLUMNS as (select m.name collate nocase as TABLE_NAME, p.name collate nocase as COLUMN_NAME, p.type as DATA_TYPE " +
            "from sqlite_master m join pragma_table_info(m.name) p where m.type = 'table') ";

        public override string CommandText
        {
            get { return base.CommandText; }
            set
            {
                if (value != null && value.Trim().StartsWith("exec sp_columns", System.StringComparison.OrdinalIgnoreCase))
                    value = "select name as COLUMN_NAME from pragma_table_info(@table_name)";
                else if (value != null && value.Contains("INFORMATION_SCHEMA.COLUMNS", System.StringComparison.OrdinalIgnoreCase))
                    value = ColunasDoEsquema + value.Replace("INFORMATION_SCHEMA.COLUMNS", "INFORMATION_SCHEMA_COLUMNS", System.StringComparison.OrdinalIgnoreCase);
                base.CommandText = value;
            }
        }
    }
}
