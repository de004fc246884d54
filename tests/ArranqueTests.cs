/*
 * Starts the module twice on freshly deleted database files, so the second start finds the tables
 * already there. It then checks that each of the four MINICM tables has one column per public
 * property of its model not marked [Ignore], in the order reflection lists them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using ServiceStack.DataAnnotations;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    public class ArranqueTests
    {
        [Fact]
        public void StartNumaBaseVaziaCriaAsTabelasEUmSegundoStartCorreLimpo()
        {
            // This class does not derive from BaseDeDados, so it deletes the files itself.
            BaseDeDados.Apagar();

            MiniCentral.Start(new DemoInovarAlunos());
            MiniCentral.Start(new DemoInovarAlunos());

            using (var db = DbFactory.Get.OpenDbConnection())
            {
                Assert.Equal(Colunas<Candidatura>(), db.GetColumnNames("MINICM_Candidatura"));
                Assert.Equal(Colunas<CandidaturasCab>(), db.GetColumnNames("MINICM_CandidaturasCab"));
                Assert.Equal(Colunas<OfertaDaRede>(), db.GetColumnNames("MINICM_OfertaDaRede"));
                Assert.Equal(Colunas<Log>(), db.GetColumnNames("MINICM_Log"));
            }
        }

        static List<string> Colunas<T>()
        {
            return typeof(T).GetProperties().Where(x => x.GetCustomAttribute<IgnoreAttribute>() == null).Select(x => x.Name).ToList();
        }
    }
}
