/*
 * Runs the candidate import end to end: each test reads a spreadsheet through
 * GeradorDeCandidaturasService or ImportadorXLSX, saves through the stores, then checks the stored
 * rows, the offers created and the text of the newest Log row. Importar follows the screen's
 * order: CheckCodEscolas returns the school names it flags, each is mapped to 250041,
 * UpdateCodigosEscola applies the map, processing must return empty text, and only then
 * SaveLoadedData writes. Reimporting the same file or an altered one then exercises unchanged
 * rows, updates, rating loss, rows left for a decision and deletion.
 */
using System.Collections.Generic;
using System.Linq;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using ServiceStack.OrmLite;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    public class ImportacaoTests : BaseDeDados
    {
        const int AnoLetivo = 2023;

        /// <summary>
        /// A importação como o ecrã a faz: a escola com o código do agrupamento recebe o código de
        /// uma escola do agrupamento.
        /// </summary>
        static Dictionary<string, string> Importar(string ficheiro, int anoCurricular = 1)
        {
            // SaveLoadedData takes no arguments, so this one instance must carry the loaded file
            // through the check, the code update, the processing and the save, in that order.
            var gerador = new GeradorDeCandidaturasService(AnoLetivo, anoCurricular, "teste");
            var escolasInvalidas = gerador.CheckCodEscolas(ficheiro);
            // The loop runs over a copy of the keys, so it never enumerates the same dictionary it
            // assigns into.
            foreach (var nome in escolasInvalidas.Keys.ToList())
                escolasInvalidas[nome] = "250041";
            gerador.UpdateCodigosEscola(escolasInvalidas);
            // Importar insists on an empty result from processing, so tests that expect other text
            // call the service directly instead.
            Assert.Equal("", gerador.ProcessarCandidaturasXLSX(ficheiro));
            gerador.SaveLoadedData();
            // Returning the rewritten map lets callers check which school names were flagged.
            return escolasInvalidas;
        }

        /// <summary>
        /// Curricular years 1 and 5 are the two the sample file creates offers for, so this returns
        /// every row that file stores.
        /// </summary>
        static List<Candidatura> Linhas()
        {
            return CandidaturasStore.GetCandidaturas(AnoLetivo, new List<int> { 1, 5 });
        }

        /// <summary>
        /// Orders all Log rows by Id and takes the last one, so the newest import's summary is
        /// checked; Last throws if no log exists.
        /// </summary>
        static string UltimoLog()
        {
            using (var db = DbFactory.Get.OpenDbConnection())
                return db.Select<Log>(x => true).OrderBy(x => x.Id).Last().LogText;
        }

        [Fact]
        public void ImportaAAmostraComOsCodigosDasEscolasDoAgrupamento()
        {
            var escolasInvalidas = Importar("candidaturas.xlsx");

            // Only one school name in the sample is flagged, so the map has a single key.
            Assert.Equal(new[] { "Escola Básica e Secundária Central" }, escolasInvalidas.Keys);

            var linhas = Linhas();
            // Six rows come from four portal ids, because 1001 and 1002 each have two preferences.
            Assert.Equal(new[] { "1001", "1001", "1002", "1002", "1003", "1006" },
                linhas.Select(x => x.Cabecalho.IdMatriculaDoPortal).OrderBy(x => x));
            var bruno = linhas.Where(x => x.Cabecalho.IdMatriculaDoPortal == "1002").OrderBy(x => x.OrdemPreferencia).ToList();
            // The first preference of 1002 holds 250041, the code Importar gave the flagged
            // school, so the mapping reaches the stored rows.
            Assert.Equal(new[] { 250041, 645709 }, bruno.Select(x => x.CodigoEscola));
            Assert.Equal("CC 30001002", bruno[0].Cabecalho.NumeroDeIdentificacao);
            Assert.Equal(new System.DateTime(2020, 10, 1), bruno[0].Cabecalho.DataNascimento);
            Assert.Equal(1, bruno[0].Cabecalho.EscalaoAbonoFamilia);
            Assert.True(linhas.Single(x => x.Cabecalho.IdMatriculaDoPortal == "1003").Cabecalho.CandidaturaTardia);

            // The import creates the missing offers: four school, curricular year and course
            // triples, each with the same Observacoes text.
            var ofertas = OfertaDaRedeStore.GetAllByYear(AnoLetivo);
            Assert.Equal(new[] { "250041 1 1", "602190 1 1", "602190 5 2", "645709 1 1" },
                ofertas.Select(x => x.CodigoEscola + " " + x.AnoCurricular + " " + x.Curso).OrderBy(x => x));
            Assert.All(ofertas, x => Assert.Equal("Oferta criada pela importação de candidaturas", x.Observacoes));
            // Curricular year 5 uses course 2 and the label "1º Ano", while the year 1 rows use
            // course 1.
            Assert.Equal("1º Ano", ofertas.Single(x => x.AnoCurricular == 5).Ano);

            var log = UltimoLog();
            Assert.Contains("Importação realizada por: UTILIZADOR_DEMO", log);
            Assert.Contains("4 novas preferências criadas", log);
            Assert.Contains("1003, Básico (1º Ano), Escola 402515", log);
        }

        [Fact]
        public void ImportarOMesmoFicheiroOutraVezNaoEncontraNadaNovo()
        {
            Importar("candidaturas.xlsx");
            // Id joined with Hash fingerprints each row, so equal lists after the reimport show
            // that no id or stored hash changed.
            var antes = Linhas().Select(x => x.Id + x.Hash).OrderBy(x => x).ToList();

            var gerador = new GeradorDeCandidaturasService(AnoLetivo, 1, "teste");
            // A file identical to what is stored yields non-empty text from processing, yet the
            // save still runs and must leave every row as it was.
            Assert.NotEqual("", gerador.ProcessarCandidaturasXLSX("candidaturas.xlsx"));
            gerador.SaveLoadedData();

            Assert.Equal(antes, Linhas().Select(x => x.Id + x.Hash).OrderBy(x => x));
            Assert.Contains("6 preferências mantêm-se inalteradas", UltimoLog());
            // A single offer for 645709 shows that the second run does not duplicate an offer it
            // created earlier.
            Assert.Single(OfertaDaRedeStore.GetAllByYear(AnoLetivo), x => x.CodigoEscola == 645709);
        }

        [Fact]
        public void UmaPreferenciaAlteradaFicaParaAtualizarEPerdeORating()
        {
            Importar("candidaturas.xlsx");
            // Rating every row first makes a later loss of rating visible.
            Linhas().ForEach(x => CandidaturasStore.UpdateRating(x));
            var ana = Linhas().Where(x => x.Cabecalho.IdMatriculaDoPortal == "1001").OrderBy(x => x.OrdemPreferencia).ToList();

            Importar("candidaturas-alteradas.xlsx");

            var anaDepois = Linhas().Where(x => x.Cabecalho.IdMatriculaDoPortal == "1001").OrderBy(x => x.OrdemPreferencia).ToList();
            // Unchanged ids show an update in place: the first preference keeps its rating, while
            // the second, now at 252013, is flagged ParaAtualizar and PerdeSeriacao and its Rating
            // drops to 0.
            Assert.Equal(ana.Select(x => x.Id), anaDepois.Select(x => x.Id));
            Assert.Equal(ana[0].Rating, anaDepois[0].Rating);
            Assert.Equal(252013, anaDepois[1].CodigoEscola);
            Assert.True(anaDepois[1].ParaAtualizar);
            Assert.True(anaDepois[1].PerdeSeriacao);
            Assert.Equal(0, anaDepois[1].Rating);
            var log = UltimoLog();
            Assert.Contains("1 preferências com alterações", log);
            Assert.Contains("1 preferências com perca de avaliação", log);
        }

        [Fact]
        public void ImportaUmCursoProfissionalDo10AnoAoLadoDeUmCientificoHumanistico()
        {
            // Curricular year 14 is passed, so the service loads that year's rows and the offers
            // are created under 14.
            Importar("candidaturas-profissional.xlsx", 14);

            var linhas = CandidaturasStore.GetCandidaturas(AnoLetivo, new List<int> { 14 });
            var gil = linhas.Single(x => x.Cabecalho.IdMatriculaDoPortal == "1007");
            // Course code, name and professional flag are compared in one tuple; row 1004 keeps
            // the non-professional course 276, and each course gets its own offer at the same
            // school.
            Assert.Equal((602, "Técnico/a de Turismo", true), (gil.CodigoCurso, gil.NomeCurso, gil.CursoProfissional));
            var duarte = linhas.Single(x => x.Cabecalho.IdMatriculaDoPortal == "1004");
            Assert.Equal((276, false), (duarte.CodigoCurso, duarte.CursoProfissional));
            Assert.Equal(new[] { "310165 14 276", "310165 14 602" },
                OfertaDaRedeStore.GetAllByYear(AnoLetivo).Select(x => x.CodigoEscola + " " + x.AnoCurricular + " " + x.Curso).OrderBy(x => x));
            Assert.Contains("1007, Secundário (10º Ano), Escola 402515, Técnico/a de Turismo", UltimoLog());
        }

        [Fact]
        public void UmaPreferenciaQueOFicheiroJaNaoTemFicaNoRegistoParaDecidir()
        {
            Importar("candidaturas.xlsx");

            var gerador = new GeradorDeCandidaturasService(AnoLetivo, 1, "teste");
            // The processing result is not checked here; the 1002 preference the file lacks is not
            // deleted, so six rows remain and the log lists it for a manual decision.
            gerador.ProcessarCandidaturasXLSX("candidaturas-sem-p2.xlsx");
            gerador.SaveLoadedData();

            Assert.Equal(6, Linhas().Count);
            var log = UltimoLog();
            Assert.Contains("preferências já importadas não encontradas (decidir se devem excluir-se):\r\n1002, Pré-Escolar, Escola 402515\r\n", log);
            Assert.Contains("4 preferências mantêm-se inalteradas", log);
        }

        [Fact]
        public void SoVoltamComoRemovidasAsCandidaturasQueOFicheiroJaNaoTem()
        {
            Importar("candidaturas.xlsx");

            // LoadCandidaturas is called directly on the first sheet against the stored year 1
            // hashes, so nothing is saved.
            var ficheiro = i9.ExcelManager.Extensions.ExportFirstSheetToDataTable("candidaturas-alteradas.xlsx", true);
            var res = new ImportadorXLSX().LoadCandidaturas(ficheiro, CandidaturasStore.GetHashes(AnoLetivo, 1), AnoLetivo, 1);

            // Only 1003, present in the store but absent from the altered file, is reported as
            // removed; the changed 1001 row is not.
            Assert.Equal(new[] { "1003" }, res.lIdPortalCandidaturas);
        }

        [Fact]
        public void UmaDataDeNascimentoVaziaNaoParaAImportacao()
        {
            var ficheiro = i9.ExcelManager.Extensions.ExportFirstSheetToDataTable("candidaturas.xlsx", true);
            // A DataTable filter finds the row for process 1006, and its birth date is set to
            // DBNull to stand for an empty cell.
            ficheiro.Select("[PM Nº Processo] = '1006'")[0]["A Data Nascimento Aluno"] = System.DBNull.Value;

            var res = new ImportadorXLSX().LoadCandidaturas(ficheiro, new List<CandidaturasStore.CandidaturaComHash>(), AnoLetivo, 1);

            // The empty date becomes default(DateTime) and the rest of the load goes on.
            Assert.Equal(default(System.DateTime), res.Candidaturas.Single(x => x.IdMatriculaDoPortal == "1006").DataNascimento);
        }

        [Fact]
        public void UmaLinhaEliminadaApagaASuaCandidatura()
        {
            Importar("candidaturas.xlsx");
            // The header id of 1003 is kept so it can be checked after the reimport removes the
            // row.
            var carla = Linhas().Single(x => x.Cabecalho.IdMatriculaDoPortal == "1003");

            Importar("candidaturas-alteradas.xlsx");

            Assert.DoesNotContain(Linhas(), x => x.Cabecalho.IdMatriculaDoPortal == "1003");
            // After deletion GetCandidatura returns an object with Id 0 rather than null, and the
            // header has no lines left.
            Assert.Equal(0, CandidaturasStore.GetCandidatura(carla.IdCandidaturasCab).Id);
            Assert.Empty(CandidaturasStore.GetCandidaturas(carla.IdCandidaturasCab));
        }
    }
}
