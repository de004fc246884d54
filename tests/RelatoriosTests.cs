/*
 * Checks the placement, waiting list and nominal list reports against a small pre-school case
 * built in the constructor. Two offers are saved and then read back for their store ids, and five
 * headers with their preferences are saved through Gravar; the one saved with false is the row the
 * report marks NA. Each report then reads everything back through the stores, keyed by the Ponte
 * offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Impressoes;
using MiniCentralMatriculas.Services;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    /// <summary>
    /// Uma oferta pequena de pré-escolar com 2 vagas e outra com 1 vaga, com linhas gravadas e
    /// seriadas pela store.
    /// </summary>
    public class RelatoriosTests : BaseDeDados
    {
        /// <summary>
        /// Both fields are read back after saving, so they hold the ids the store assigned, which
        /// the report methods take as input.
        /// </summary>
        readonly OfertaDaRede ponte;
        readonly OfertaDaRede monte;

        public RelatoriosTests()
        {
            OfertaDaRedeStore.Save(Oferta(645709, "Jardim de Infância da Ponte", 2));
            OfertaDaRedeStore.Save(Oferta(602190, "Escola Básica do Monte", 1));
            ponte = OfertaDaRedeStore.GetAllByYear(2023).Single(x => x.CodigoEscola == 645709);
            monte = OfertaDaRedeStore.GetAllByYear(2023).Single(x => x.CodigoEscola == 602190);

            // Bruno frequentou a escola; Ana é a mais nova dos de 5 anos; Carla fica colocada no Monte.
            Gravar(Cabecalho("Bruno Costa", new DateTime(2019, 3, 1), 645709), 645709, 1, true);
            // Births one day apart make the younger of the two win the tie-break, which the report
            // shows as "Mais novo em dias.".
            Gravar(Cabecalho("Ana Silva", new DateTime(2019, 3, 2)), 645709, 1, true);
            // One header with two preferences, first at the one-vacancy Monte offer and then at
            // Ponte, so the Ponte report shows it placed elsewhere.
            var carla = Cabecalho("Carla Dias", new DateTime(2019, 2, 1));
            Gravar(carla, 602190, 1, true);
            Gravar(carla, 645709, 2, true);
            var eva = Cabecalho("Eva Lopes", new DateTime(2019, 1, 1));
            // Phone and email are set only here, for the waiting-list contact check.
            eva.TelemovelEE = "912345678";
            eva.EmailEE = "eva@exemplo.pt";
            Gravar(eva, 645709, 1, true);
            Gravar(Cabecalho("Duarte Reis", new DateTime(2019, 1, 1)), 645709, 1, false);
        }

        /// <summary>
        /// Both offers share year 2023, curricular year 1 and course 1, and differ only in school,
        /// name and vacancies.
        /// </summary>
        static OfertaDaRede Oferta(int escola, string nome, int vagas)
        {
            return new OfertaDaRede { CodigoEscola = escola, NomeEscola = nome, AnoLetivo = 2023, AnoCurricular = 1, Ano = "Pré-Escolar", Curso = 1, NomeCurso = "Educação Pré-Escolar", VagasTotais = vagas };
        }

        /// <summary>
        /// The identification number is built from the name, so each header differs; escolaAnterior
        /// defaults to 0.
        /// </summary>
        static CandidaturasCab Cabecalho(string nome, DateTime nascimento, int escolaAnterior = 0)
        {
            return new CandidaturasCab { NomeAluno = nome, NomeEncEduc = "EE de " + nome, NumeroDeIdentificacao = "CC " + nome, DataNascimento = nascimento, AnoLetivo = 2023, CodigoEscolaAnoAnterior = escolaAnterior };
        }

        [Fact]
        public void ColocacoesDaOferta()
        {
            // Monte is passed as the other offer so that a placement there shows up in Info.
            var dados = Colocacoes.DaReportDaOferta(ponte, new List<OfertaDaRede> { monte });

            Assert.Equal(new[] { "Bruno Costa", "Ana Silva", "Carla Dias", "Eva Lopes", "Duarte Reis" }, dados.DadosCandidaturas.Select(x => x.NomeAluno));
            Assert.Equal(new[] { "C", "C", "", "", "NA" }, dados.DadosCandidaturas.Select(x => x.Situacao));
            Assert.Equal(new[] { 1, 1, 2, 1, 1 }, dados.DadosCandidaturas.Select(x => x.Opcao));
            Assert.Equal(new[] { "", "", "Colocado: EB do Monte (1ª Opção)", "", "" }, dados.DadosCandidaturas.Select(x => x.Info));
            Assert.Equal(new[] { "Frequentou a escola (renovação de matricula).", "Mais novo em dias.", "Mais novo em dias.", "", "" },
                dados.DadosCandidaturas.Select(x => x.Criterio));
            Assert.Equal(new[] { 2, 0, 0, 0, 0 }, dados.DadosEscola.TotaisPref);
            // Totals come back as strings: 2 placed, 2 not placed, 1 invalid and 1 placed in
            // another offer.
            Assert.Equal(("2", "2", "1", "1"), (dados.DadosEscola.TotalColocados, dados.DadosEscola.TotalNaoColocados, dados.DadosEscola.TotalInvalidos, dados.DadosEscola.TotalColocadosEmOutraOferta));
            Assert.Equal("2", dados.DadosEscola.Vagas);
            // File names join the school name, course name and year label, with a .pdf or .xls
            // extension.
            Assert.Equal("Jardim de Infância da Ponte_Educação Pré-Escolar: Pré-Escolar.pdf", dados.GetNomeFicheiro());
            Assert.Equal("Jardim de Infância da Ponte_Educação Pré-Escolar: Pré-Escolar.xls", dados.GetNomeFicheiroExcel());
        }

        [Fact]
        public void ListaDeEsperaDeixaDeForaOsColocadosNoutraOferta()
        {
            // Only the valid row that is unplaced at Ponte and not placed at Monte stays on the
            // list; the contact joins phone and email with Environment.NewLine, and the birth date
            // is formatted dd-MM-yyyy.
            var dados = ListaEspera.GetData(ponte.Id);

            Assert.Equal("Jardim de Infância da Ponte - Pré-Escolar", dados.EscolaAnoCurricularCurso);
            var eva = Assert.Single(dados.Candidatos);
            Assert.Equal("Eva Lopes", eva.Nome);
            Assert.Equal("EE de Eva Lopes", eva.NomeEE);
            Assert.Equal("912345678" + Environment.NewLine + "eva@exemplo.pt", eva.Contacto);
            Assert.Equal("01-01-2019", eva.DataNascimento);
        }

        [Fact]
        public void ListaNominalDosColocados()
        {
            var dados = ListaNominalColocadosOferta.GetData(ponte.Id);

            // The placed names come in name order here, unlike the ranked report order.
            Assert.Equal(new[] { "Ana Silva", "Bruno Costa" }, dados.Candidatos);
            Assert.Equal("Jardim de Infância da Ponte - Pré-Escolar", dados.EscolaAnoCurricularCurso);
            // The check stays false until the offer's rows are rated; running UpdateRating over
            // them turns it true.
            Assert.False(ListaNominalColocadosOferta.TodasAsCandidaturasDe1OpcaoValidadas(ponte.Id));

            CandidaturasStore.GetCandidaturasPelaOferta(ponte.Id, false).ForEach(x => CandidaturasStore.UpdateRating(x));

            Assert.True(ListaNominalColocadosOferta.TodasAsCandidaturasDe1OpcaoValidadas(ponte.Id));
        }
    }
}
