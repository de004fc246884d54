/*
 * Checks the schema upkeep done at start and the column helpers. A restart re-adds a dropped
 * column and gives course codes to rows that have only a course name. The helpers find columns by
 * exact name and add each column only once.
 */
using System.Linq;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using ServiceStack.OrmLite;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    public class EsquemaTests : BaseDeDados
    {
        [Fact]
        public void UmSegundoArranqueAcrescentaAsColunasEmFaltaEDaCodigosAosCursos0()
        {
            var cab = new CandidaturasCab { NomeAluno = "Duarte Reis", AnoLetivo = 2023 };
            // The first two lines have a course name but code 0, while the third already has code
            // 601.
            CandidaturasStore.SaveCandidaturaELinha(new Candidatura { Cabecalho = cab, OrdemPreferencia = 1, CodigoEscola = 602190, AnoCurricular = 14, NomeCurso = "Técnico de Informática" }, false);
            CandidaturasStore.SaveCandidaturaELinha(new Candidatura { Cabecalho = cab, OrdemPreferencia = 2, CodigoEscola = 602190, AnoCurricular = 14, NomeCurso = "Técnico de Turismo" }, false);
            CandidaturasStore.SaveCandidaturaELinha(new Candidatura { Cabecalho = cab, OrdemPreferencia = 3, CodigoEscola = 602190, AnoCurricular = 14, CodigoCurso = 601, NomeCurso = "Outro" }, false);
            OfertaDaRedeStore.Save(new OfertaDaRede { CodigoEscola = 602190, AnoLetivo = 2023, AnoCurricular = 14, NomeCurso = "Técnico de Turismo" });
            OfertaDaRedeStore.Save(new OfertaDaRede { CodigoEscola = 602190, AnoLetivo = 2024, AnoCurricular = 14, NomeCurso = "Técnico de Desporto" });
            // The course is stored in capitals, so the restart must match Técnico de Informática
            // to it regardless of case and keep id 1000000.
            CursosManager.AddCurso("TÉCNICO DE INFORMÁTICA");
            using (var db = DbFactory.Get.OpenDbConnection())
                db.ExecuteSql("alter table MINICM_Candidatura drop column MudouDeCurso", 30);

            MiniCentral.Start(new DemoInovarAlunos());

            // Turismo, not yet a course, becomes 1000001 for both the second line and the 2023
            // offer. Code 601 is left alone, the 2024 offer keeps 0 and Desporto is not added.
            Assert.Equal(new[] { 1000000, 1000001, 601 }, CandidaturasStore.GetCandidaturas(cab.Id).OrderBy(x => x.OrdemPreferencia).Select(x => x.CodigoCurso));
            Assert.Equal(1000001, OfertaDaRedeStore.GetAllByYear(2023).Single().Curso);
            Assert.Equal(0, OfertaDaRedeStore.GetAllByYear(2024).Single().Curso);
            Assert.Equal(new[] { "TÉCNICO DE INFORMÁTICA", "Técnico de Turismo" }, CursosManager.LoadAll().Select(x => x.Nome));
            using (var db = DbFactory.Get.OpenDbConnection())
                Assert.True(db.ColumnExists<Candidatura>("MudouDeCurso"));
        }

        [Fact]
        public void AsColunasProcuramSePeloNomeExatoESoSaoAcrescentadasUmaVez()
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                Assert.True(db.TableHasColumn("MINICM_Log", "LogText"));
                // The name must match in case: LogText is found, logtext is not, and a missing
                // table gives false rather than an error.
                Assert.False(db.TableHasColumn("MINICM_Log", "logtext"));
                Assert.False(db.TableHasColumn("MINICM_Inexistente", "Id"));
                Assert.False(db.ColumnExists<Log>("Texto"));

                Assert.Equal(0, db.ExecuteSql("alter table MINICM_Log drop column LogText", 30));
                db.ExecuteSql("alter table MINICM_Log drop column Data", 30);
                Assert.False(db.ColumnExists<Log>("LogText"));

                // Adding returns true only when the column was missing, and a second call adds
                // nothing, through either overload.
                Assert.True(db.AddColumnIfNotExists<Log>(x => x.LogText));
                Assert.False(db.AddColumnIfNotExists<Log>(x => x.LogText));
                var data = ModelDefinition<Log>.Definition.GetFieldDefinition<Log>(x => x.Data);
                db.AddColumnIfNotExists<Log>(data);
                db.AddColumnIfNotExists<Log>(data);

                // Re-added columns follow Id in the order they were added.
                Assert.Equal(new[] { "Id", "LogText", "Data" }, db.GetColumnNames("MINICM_Log"));
            }
        }

        [Fact]
        public void ExecuteSqlComTempoLimiteDevolveAsLinhasAfetadas()
        {
            LogStore.Save(new Log { LogText = "a" });
            LogStore.Save(new Log { LogText = "b" });
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                Assert.Equal(2, db.ExecuteSql("update MINICM_Log set LogText = 'c'", 1));
                // Blank SQL gives -1, while the update gives the rows it changed, 2 here.
                Assert.Equal(-1, db.ExecuteSql(" ", 1));
                Assert.Equal(new[] { "c", "c" }, db.Select<Log>(x => true).Select(x => x.LogText));
            }
        }
    }
}
