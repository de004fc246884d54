/*
 * Each test gets an emptied database with the module started by BaseDeDados, plus the three lines
 * the constructor writes through Gravar. The tests change those lines through the store and read
 * them back with GetCandidatura and GetCandidaturas. They check that only the targeted header or
 * line changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    /// <summary>
    /// A Ana pede duas escolas e o Bruno uma, gravados pela store sem rating.
    /// </summary>
    public class CandidaturasStoreTests : BaseDeDados
    {
        /// <summary>
        /// The tests rely on the save having filled Id and IdCandidaturasCab on these same objects.
        /// </summary>
        readonly Candidatura ana1, ana2, bruno1;

        public CandidaturasStoreTests()
        {
            ana1 = Gravar(Cabecalho("Ana Silva", "P1"), 645709, 1, false);
            // Reusing ana1's header puts both of Ana's preferences, orders 1 and 2, under one
            // header.
            ana2 = Gravar(ana1.Cabecalho, 602190, 2, false);
            bruno1 = Gravar(Cabecalho("Bruno Costa", "P2"), 645709, 1, false);
        }

        static CandidaturasCab Cabecalho(string nome, string idPortal)
        {
            return new CandidaturasCab { NomeAluno = nome, IdMatriculaDoPortal = idPortal, AnoLetivo = 2023, DataNascimento = new DateTime(2019, 3, 1) };
        }

        /// <summary>
        /// Rereads the line through its header, so asserts see stored values rather than the object
        /// in memory; Single fails unless exactly one line has that Id.
        /// </summary>
        static Candidatura Linha(Candidatura linha)
        {
            return CandidaturasStore.GetCandidatura(linha.IdCandidaturasCab).LinhasCandidatura.Single(x => x.Id == linha.Id);
        }

        [Fact]
        public void ApagarPeloIdDoPortalLevaOCabecalhoEAsSuasLinhas()
        {
            CandidaturasStore.DeleteByIdPortal("P1");
            CandidaturasStore.DeleteByIdPortal("desconhecido");

            var ana = CandidaturasStore.GetCandidatura(ana1.IdCandidaturasCab);
            // A deleted header still comes back as an object, with Id 0 and no lines, not as null.
            Assert.Equal(0, ana.Id);
            Assert.Empty(ana.LinhasCandidatura);
            Assert.Empty(CandidaturasStore.GetCandidaturas(ana1.IdCandidaturasCab));
            Assert.Equal(new[] { bruno1.Id }, CandidaturasStore.GetCandidaturas(bruno1.IdCandidaturasCab).Select(x => x.Id));
            Assert.Equal("Bruno Costa", CandidaturasStore.GetCandidatura(bruno1.IdCandidaturasCab).NomeAluno);
        }

        [Fact]
        public void AbonoIrmaosESinalizacoesNEEFicamNoRegistoIndicado()
        {
            // Each update must land only where aimed: the escalão by portal id on Bruno (P2), the
            // siblings on ana2 and the NEE flags on Ana's header. So ana1 keeps null siblings and
            // Bruno's NeeCei stays false.
            CandidaturasStore.AtualizaEscalaoAbonoFamilia("P2", 2);
            CandidaturasStore.AtualizaEscalaoAbonoFamilia("desconhecido", 3);
            CandidaturasStore.SaveIrmaos(ana2.Id, new List<int> { 15, 27 });
            CandidaturasStore.SaveSinalizacoesNEE(ana1.IdCandidaturasCab, true, false);

            var bruno = CandidaturasStore.GetCandidatura(bruno1.IdCandidaturasCab);
            var ana = CandidaturasStore.GetCandidatura(ana1.IdCandidaturasCab);
            Assert.Equal(2, bruno.EscalaoAbonoFamilia);
            Assert.Equal(0, ana.EscalaoAbonoFamilia);
            Assert.Equal(new[] { 15, 27 }, Linha(ana2).FKAlunoDosIrmaos);
            Assert.Null(Linha(ana1).FKAlunoDosIrmaos);
            Assert.True(ana.NeeCei);
            Assert.False(ana.NeeReduzTurma);
            Assert.False(bruno.NeeCei);
        }

        [Fact]
        public void ColocadasNoUltimoRecalculoEContagemDosNaoColocados()
        {
            // After these calls bruno1 stays placed and ana1 is unplaced again; the empty list
            // changes nothing.
            CandidaturasStore.SetCandidaturasComoColocadas(new List<int> { ana1.Id, bruno1.Id });
            CandidaturasStore.SetCandidaturasComoNaoColocadas(new List<int> { ana1.Id });
            CandidaturasStore.SetCandidaturasComoColocadas(new List<int>());

            Assert.False(Linha(ana1).ColocadoNoUltimoRecalculo);
            Assert.False(Linha(ana2).ColocadoNoUltimoRecalculo);
            Assert.True(Linha(bruno1).ColocadoNoUltimoRecalculo);

            // Cada candidato conta uma vez, pela sua última preferência.
            Assert.Equal(2, CandidaturasStore.GetNumeroCandidaturasNaoColocadas(new List<int> { ana1.Id, ana2.Id, bruno1.Id }));
            // With all three ids, Ana counts once through ana2, her order 2, and Bruno once
            // through bruno1, giving 2 even though bruno1 is placed. ana1 alone is not Ana's last
            // preference and gives 0.
            Assert.Equal(0, CandidaturasStore.GetNumeroCandidaturasNaoColocadas(new List<int> { ana1.Id }));
            Assert.Equal(0, CandidaturasStore.GetNumeroCandidaturasNaoColocadas(new List<int>()));
        }

        [Fact]
        public void SeriarGravaORatingQueSoMudaQuandoOsCriteriosMudam()
        {
            var carla = Gravar(Cabecalho("Carla Dias", "P3"), 645709, 1, true);
            Assert.True(Linha(carla).Rating > 0);
            Assert.Equal(carla.Rating, Linha(carla).Rating);

            // ana1 has the same school, order, course, birth date and year as Carla, so
            // recalculating its rating must give Carla's value.
            var ana = Linha(ana1);
            ana.Cabecalho = CandidaturasStore.GetCandidatura(ana.IdCandidaturasCab);
            CandidaturasStore.UpdateRating(ana);
            Assert.Equal(carla.Rating, Linha(ana1).Rating);

            // Sem mudança no rating nada é gravado.
            ana.Cabecalho.NomeAluno = "Ana Sousa";
            CandidaturasStore.UpdateRating(ana);
            Assert.Equal("Ana Silva", CandidaturasStore.GetCandidatura(ana.IdCandidaturasCab).NomeAluno);

            // A late submission must lower the rating below Carla's, and LimparRating must reset
            // it to 0.
            ana.Cabecalho.CandidaturaTardia = true;
            CandidaturasStore.UpdateRating(ana);
            Assert.True(Linha(ana1).Rating < carla.Rating);

            CandidaturasStore.LimparRating(ana1.Id);
            Assert.Equal(0, Linha(ana1).Rating);
        }
    }
}
