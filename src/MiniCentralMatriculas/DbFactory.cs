using System.Collections.Generic;
using System.Configuration;
using System.Data;
using ServiceStack.OrmLite;

namespace MiniCentralMatriculas
{
    /// <summary>
    /// Single point for the connection string and OrmLite factory, both built once when the class
    /// is first used.
    /// </summary>
    static class DbFactory
    {
        /// <summary>
        /// Nome do parametro da connection string
        /// </summary>
        static readonly string CnnName = "IdentificacaoCnnStr";

        /// <summary>
        /// Reading this throws when the type is first used if the named connection string is absent
        /// from the config.
        /// </summary>
        public static readonly string CnnString = ConfigurationManager.ConnectionStrings[CnnName].ConnectionString;

        /// <summary>
        /// Init also registers the same connection string with InovarMais.Core.SQL, which InitDB
        /// uses for its Q queries.
        /// </summary>
        public static readonly OrmLiteConnectionFactory Get = Init();


        private static OrmLiteConnectionFactory Init()
        {
            InovarMais.Core.SQL.SetConnectionString(InovarMais.Core.Shared.BdItem.MiniCentralMatricula, CnnString);
            return new OrmLiteConnectionFactory(CnnString, SqlServerDialect.Provider);
        }

        /// <summary>
        /// Reads column names through sp_columns with the table name passed as a parameter; returns
        /// an empty list for an unknown table.
        /// </summary>
        static List<string> GetColumnNames(this IDbConnection db, string tableName)
        {
            var columnNames = new List<string>();
            using (var cmd = db.CreateCommand())
            {
                //From Here http://bytes.com/topic/sql-server/answers/640275-how-list-all-columns-specific-table
                cmd.CommandText = "exec sp_columns @table_name";
                var tableParam = cmd.CreateParameter();
                tableParam.ParameterName = "@table_name";
                tableParam.Value = tableName;
                cmd.Parameters.Add(tableParam);
                var dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    var columnOrdinal = dr.GetOrdinal("COLUMN_NAME");
                    columnNames.Add(dr.GetString(columnOrdinal));
                }

                dr.Close();
            }


            return columnNames;
        }

        /// <summary>
        /// Character sizes for text columns; the enum values are the lengths.
        /// </summary>
        public enum TamanhoCamposTexto
        {
            NumeroDeIdentificacao = 50,
            Nomes = 255,
            Moradas = 500,
            Localidades = 255,
            Codigos = 50,
            AreasDeInfluencia = 50,
            TextoPequeno = 500,
            TextoMedio = 1000,
            Listas = 2000,
            JSON = 8000
        }

        /// <summary>
        /// Executa o sql indicado sem obter os dados de retorno
        /// </summary>
        /// <param name="db">Conexao</param>
        /// <param name="sql">Sql a executar</param>
        /// <returns>Returns the number of rows changed/affected by the SQL</returns>
        internal static int ExecuteSql(this IDbConnection db, string sql, int ConnectionTimeOut)
        {
            return db.ExecuteSql(sql, ConnectionTimeOut, null);
        }

        /// <summary>
        ///  Executa o sql indicado sem obter os dados de retorno
        /// </summary>
        /// <param name="db">Conexao</param>
        /// <param name="sql">Sql a executar</param>
        /// <param name="parameters">lista de parametros a usar</param>
        /// <returns>Returns the number of rows changed/affected by the SQL</returns>
        internal static int ExecuteSql(this IDbConnection db, string sql, int ConnectionTimeOut, params IDataParameter[] parameters)
        {
            // A null connection or blank SQL returns -1 rather than throwing, which callers cannot
            // tell from a failed count.
            if (db == null || string.IsNullOrWhiteSpace(sql))
                return -1;

            using var command = db.CreateCommand();
            // The timeout is given in seconds; 0 means no time limit for SqlCommand.
            command.CommandTimeout = ConnectionTimeOut;
            command.CommandText = sql;
            if (parameters.HasItems())
            {
                foreach (var param in parameters)
                {
                    command.Parameters.Add(param);
                }
            }

            return command.ExecuteNonQuery();
        }
    }
}
