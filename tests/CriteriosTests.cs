/*
 * Calls the placement criteria directly on lines built in memory, with no database and null as the
 * second argument. It checks which birth dates, flags and schools give the MAX or the MIN string
 * at each boundary, and the text the criteria show.
 */
using System;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.CriteriosDeColocacao;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    /// <summary>
    /// Regras dos critérios nos seus limites; as datas de referência são de AnoLetivo + 1 (2024).
    /// </summary>
    public class CriteriosTests
    {
        const string MAX = CriterioDeColocacaoBase.MAX;
        const string MIN = CriterioDeColocacaoBase.MIN;

        /// <summary>
        /// Every line has school 645709, curricular year 1 and school year 2023, so only the birth
        /// date, the late flag and last year's school vary.
        /// </summary>
        static Candidatura Linha(DateTime nascimento, bool tardia = false, int escolaAnterior = 0)
        {
            return new Candidatura
            {
                CodigoEscola = 645709,
                AnoCurricular = 1,
                Cabecalho = new CandidaturasCab { AnoLetivo = 2023, DataNascimento = nascimento, CandidaturaTardia = tardia, CodigoEscolaAnoAnterior = escolaAnterior }
            };
        }

        /// <summary>
        /// On 31 Dec 2024 a child born 31 Dec 2019 has just turned 5, while one born 1 Jan 2020 is
        /// still 4.
        /// </summary>
        [Theory]
        [InlineData(2019, 12, 31, MAX)]
        [InlineData(2020, 1, 1, MIN)]
        public void Tem5AnosEm31Dez(int ano, int mes, int dia, string esperado)
        {
            Assert.Equal(esperado, new CandidatoTem5AnosEm31Dez().Calcular(Linha(new DateTime(ano, mes, dia)), null));
        }

        /// <summary>
        /// The MAX rows span all of 2020, so this criterion wants exactly 4 years on 31 Dec 2024,
        /// and a child already 5 gets MIN.
        /// </summary>
        [Theory]
        [InlineData(2019, 12, 31, MIN)]
        [InlineData(2020, 1, 1, MAX)]
        [InlineData(2020, 12, 31, MAX)]
        [InlineData(2021, 1, 1, MIN)]
        public void Tem4AnosEm31Dez(int ano, int mes, int dia, string esperado)
        {
            Assert.Equal(esperado, new CandidatoTem4AnosEm31Dez().Calcular(Linha(new DateTime(ano, mes, dia)), null));
        }

        /// <summary>
        /// Born 15 Sep 2021 turns 3 on 15 Sep 2024 and meets both criteria. A day earlier meets
        /// only the 15 Sep one, and a day later only the 31 Dec one. Born 2022 is not yet 3 and
        /// born 2020 is already 4, so both give MIN.
        /// </summary>
        [Theory]
        [InlineData(2021, 9, 14, MAX, MIN)]
        [InlineData(2021, 9, 15, MAX, MAX)]
        [InlineData(2021, 9, 16, MIN, MAX)]
        [InlineData(2021, 12, 31, MIN, MAX)]
        [InlineData(2022, 1, 1, MIN, MIN)]
        [InlineData(2020, 12, 31, MIN, MIN)]
        public void Tem3AnosEm15SetOuSoEm31Dez(int ano, int mes, int dia, string em15Set, string em31Dez)
        {
            var linha = Linha(new DateTime(ano, mes, dia));
            Assert.Equal(em15Set, new CandidatoTem3AnosEm15Set().Calcular(linha, null));
            Assert.Equal(em31Dez, new CandidatoTem3AnosEm31Dez().Calcular(linha, null));
        }

        [Fact]
        public void UmCriterioCompostoPrecisaDasDuasPartes()
        {
            // Born 1 Jun 2019 is 5 by 31 Dec 2024, so only the late flag or a 2020 birth date
            // turns the result to MIN.
            var criterio = new CandidatoNaoTardioTem5AnosEm31Dez();
            Assert.Equal(MAX, criterio.Calcular(Linha(new DateTime(2019, 6, 1)), null));
            Assert.Equal(MIN, criterio.Calcular(Linha(new DateTime(2019, 6, 1), tardia: true), null));
            Assert.Equal(MIN, criterio.Calcular(Linha(new DateTime(2020, 6, 1)), null));
            Assert.Equal("Submetida no prazo e 5 anos a 31 de dez.", criterio.DescricaoBreve);
        }

        [Fact]
        public void UmaCandidaturaTardiaNaoCumpreONaoTardio()
        {
            var criterio = new CandidatoNaoTardio();
            Assert.Equal(MAX, criterio.Calcular(Linha(new DateTime(2019, 6, 1)), null));
            Assert.Equal(MIN, criterio.Calcular(Linha(new DateTime(2019, 6, 1), tardia: true), null));
            Assert.Equal("Não", ((ICriterioColocacao)criterio).Exibir(Linha(new DateTime(2019, 6, 1), tardia: true), null));
            Assert.Equal("Sim", ((ICriterioColocacao)criterio).Exibir(Linha(new DateTime(2019, 6, 1)), null));
        }

        [Fact]
        public void FrequentouAEscolaQuandoAEscolaAnteriorEAEscolaDaLinha()
        {
            var criterio = new CandidatoFrequentouEscolaNoAnoAnterior();
            Assert.Equal(MAX, criterio.Calcular(Linha(new DateTime(2019, 6, 1), escolaAnterior: 645709), null));
            Assert.Equal(MIN, criterio.Calcular(Linha(new DateTime(2019, 6, 1), escolaAnterior: 602190), null));
        }

        [Fact]
        public void OMaisNovoFicaAcimaEUmaDataFuturaFicaEmUltimo()
        {
            var criterio = new CandidatoMaisNovoEmDias();
            var maisNovo = criterio.Calcular(Linha(DateTime.Today.AddDays(-100)), null);
            var maisVelho = criterio.Calcular(Linha(DateTime.Today.AddDays(-101)), null);
            var futuro = criterio.Calcular(Linha(DateTime.Today.AddDays(1)), null);

            // The expected values equal 99999 minus the age in days, so 100 days gives 99899 and a
            // younger child gets a larger value. A birth date after today gives MIN.
            Assert.Equal("99899", maisNovo);
            Assert.Equal("99898", maisVelho);
            Assert.Equal(MIN, futuro);
            Assert.Equal("100 dias", criterio.Exibir(Linha(DateTime.Today.AddDays(-100)), null));
        }
    }
}
