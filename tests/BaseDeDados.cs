using System.Configuration;
using System.IO;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Microsoft.Data.Sqlite;
using MiniCentralMatriculas;
using MiniCentralMatriculas.Services;
using Xunit;

// Todas as classes de testes usam o mesmo ficheiro de base de dados.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiniCentralMatriculas.Tests
{
    /// <summary>
    /// Cada teste começa com bases de dados vazias e o módulo arrancado como a aplicação anfitriã o
    /// arranca.
    /// </summary>
    public abstract class BaseDeDados
    {
        protected BaseDeDados()
        {
            Apagar();
            SQL.SetConnectionString(BdItem.ADMIN, ConfigurationManager.ConnectionStrings["AdminCnnStr"].ConnectionString);
            SQL.X(BdItem.ADMIN, "create table modelpersistence (pk varchar(255) primary key, model text)");
            MiniCentral.Start(new DemoInovarAlunos());
        }

        public static void Apagar()
        {
            SqliteConnection.ClearAllPools();
            File.Delete("minicm-testes.db");
            File.Delete("admin-testes.db");
        }
    }
}
