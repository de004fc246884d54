/*
 * Tests the ranking rules without a database. Linha builds candidaturas at one school with only
 * the fields the rating reads, ComputarRating fills Rating, CriterioDesempateSeguinte returns the
 * tie-break text for a row within a list, and Helper.GetCandidaturasColocadas picks the placed
 * rows from a list and a vacancy count.
 */
using System;
using System.Collections.Generic;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    public class SeriacaoTests
    {
        static Candidatura Linha(int anoCurricular, DateTime nascimento, int escolaAnterior = 0, bool tardia = false)
        {
            return new Candidatura
            {
                CodigoEscola = 645709,
                AnoCurricular = anoCurricular,
                Cabecalho = new CandidaturasCab { AnoLetivo = 2023, DataNascimento = nascimento, CodigoEscolaAnoAnterior = escolaAnterior, CandidaturaTardia = tardia }
            };
        }

        [Fact]
        public void ORatingOrdenaPelosCriteriosPorOrdemDePrioridade()
        {
            var frequentou = Linha(1, new DateTime(2021, 3, 1), escolaAnterior: 645709);
            var cincoAnos = Linha(1, new DateTime(2019, 3, 1));
            var maisNovo = Linha(1, new DateTime(2019, 3, 2));
            // Null is passed as the first argument, and the rating is still computed from the row
            // alone.
            AlgoritmoDeSeriacao.ComputarRating(null, frequentou);
            AlgoritmoDeSeriacao.ComputarRating(null, cincoAnos);
            AlgoritmoDeSeriacao.ComputarRating(null, maisNovo);

            Assert.True(frequentou.Rating > maisNovo.Rating);
            Assert.True(maisNovo.Rating > cincoAnos.Rating);
            // A pre-school rating has 56 digits, a leading 1 followed by eleven 5-digit criterion
            // blocks, so an earlier block outweighs every later one.
            Assert.Equal(1 + 11 * 5, frequentou.Rating.ToString().Length);
            // The row with no previous school shows 00000 in the first block and 99999 in the
            // second.
            Assert.StartsWith("1" + "00000" + "99999", cincoAnos.Rating.ToString());

            var lista = new List<Candidatura> { cincoAnos, maisNovo, frequentou };
            Assert.Equal("Frequentou a escola (renovação de matricula).", frequentou.CriterioDesempateSeguinte(lista));
            Assert.Equal("Mais novo em dias.", maisNovo.CriterioDesempateSeguinte(lista));
            Assert.Equal("", cincoAnos.CriterioDesempateSeguinte(lista));
            // A fresh row that is not in the list gets empty text, as does the lowest-ranked row.
            Assert.Equal("", Linha(1, new DateTime(2019, 3, 1)).CriterioDesempateSeguinte(lista));
        }

        [Fact]
        public void ForaDoPreEscolarSoContamOsQuatroCriteriosGerais()
        {
            var noPrazo = Linha(5, new DateTime(2017, 3, 1));
            var tardia = Linha(5, new DateTime(2017, 3, 2), tardia: true);
            AlgoritmoDeSeriacao.ComputarRating(null, noPrazo);
            AlgoritmoDeSeriacao.ComputarRating(null, tardia);

            // Outside pre-school only four blocks follow the leading 1, giving 21 digits.
            Assert.Equal(1 + 4 * 5, noPrazo.Rating.ToString().Length);
            Assert.True(noPrazo.Rating > tardia.Rating);
            // The late submission ranks lower, so the on-time row's tie-break text is "Submetida
            // no prazo.".
            Assert.Equal("Submetida no prazo.", noPrazo.CriterioDesempateSeguinte(new List<Candidatura> { tardia, noPrazo }));
        }

        [Fact]
        public void ColocaAsForcadasEDepoisOsRatingsMaisAltosAteAsVagas()
        {
            var forcada = new Candidatura { Forcado = true };
            var excluida = new Candidatura { Rating = 900, CandidaturaExcluida = true };
            var naoSeriada = new Candidatura();
            var alta = new Candidatura { Rating = 300 };
            var media = new Candidatura { Rating = 200 };
            var baixa = new Candidatura { Rating = 100 };
            var linhas = new List<Candidatura> { baixa, excluida, naoSeriada, media, forcada, alta };

            // Forced rows are placed first even past the vacancies, excluded rows and rows left at
            // Rating 0 are never placed, and the rest fill by descending rating: 3 vacancies give
            // the forced row and the top two, 1 or 0 give only the forced row, and 10 give all
            // four eligible rows.
            Assert.Equal(new[] { forcada, alta, media }, Helper.GetCandidaturasColocadas(linhas, 3));
            Assert.Equal(new[] { forcada }, Helper.GetCandidaturasColocadas(linhas, 1));
            Assert.Equal(new[] { forcada }, Helper.GetCandidaturasColocadas(linhas, 0));
            Assert.Equal(new[] { forcada, alta, media, baixa }, Helper.GetCandidaturasColocadas(linhas, 10));
        }
    }
}
