using System;
using System.Configuration;
using System.IO;
using InovarMais.Core;
using InovarMais.Core.Shared;
using MiniCentralMatriculas;
using MiniCentralMatriculas.Services;

namespace Example
{
    /// <summary>
    /// A parte da aplicação anfitriã: prepara as bases de dados, arranca o módulo e mostra o que ele criou.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // Cada execução começa com bases de dados vazias, para que duas execuções mostrem o mesmo.
            File.Delete("minicm.db");
            File.Delete("admin.db");

            SQL.SetConnectionString(BdItem.ADMIN, ConfigurationManager.ConnectionStrings["AdminCnnStr"].ConnectionString);
            SQL.X(BdItem.ADMIN, "create table modelpersistence (pk varchar(255) primary key, model text)");

            MiniCentral.Start(new DemoInovarAlunos());

            Console.WriteLine("Tabelas do módulo:");
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                foreach (var tabela in new[] { "MINICM_Candidatura", "MINICM_CandidaturasCab", "MINICM_OfertaDaRede", "MINICM_Log" })
                    Console.WriteLine("  " + tabela + ": " + string.Join(", ", db.GetColumnNames(tabela)));
            }
        }
    }
}
