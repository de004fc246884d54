using System.Configuration;
using System.IO;
using InovarMais.Core;
using InovarMais.Core.Shared;
using Microsoft.Data.Sqlite;
using MiniCentralMatriculas;
using MiniCentralMatriculas.BDObjects;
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

        /// <summary>
        /// Grava pela store uma linha de pré-escolar (curso 1) do cabeçalho, seriada ou não.
        /// </summary>
        private protected static Candidatura Gravar(CandidaturasCab cab, int escola, int ordem, bool seriar)
        {
            var linha = new Candidatura { Cabecalho = cab, CodigoEscola = escola, OrdemPreferencia = ordem, AnoCurricular = 1, CodigoCurso = 1 };
            CandidaturasStore.SaveCandidaturaELinha(linha, seriar);
            return linha;
        }

        public static void Apagar()
        {
            SqliteConnection.ClearAllPools();
            File.Delete("minicm-testes.db");
            File.Delete("admin-testes.db");
        }
    }
}
