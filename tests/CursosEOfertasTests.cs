/*
 * Checks the course catalogue and the offer store on an emptied database. Course ids start at
 * 1000000 and name lookups ignore case. Offers are inserted, updated, found by year and by id, and
 * deleted.
 */
using System.Linq;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using Xunit;

namespace MiniCentralMatriculas.Tests
{
    public class CursosEOfertasTests : BaseDeDados
    {
        [Fact]
        public void OsCursosNumeramDe1000000EUmNomeJaGuardadoDevolveOCursoGuardado()
        {
            Assert.Empty(CursosManager.LoadAll());

            Assert.Equal(1000000, CursosManager.AddCurso("Técnico de Informática").Id);
            Assert.Equal(1000001, CursosManager.AddCurso("Técnico de Turismo").Id);
            // A stored name in other case returns the stored course, 1000000, without adding one.
            Assert.Equal(1000000, CursosManager.AddCurso("TÉCNICO DE INFORMÁTICA").Id);
            Assert.Equal("Técnico de Turismo", CursosManager.GetCurso(1000001).Nome);
            Assert.Null(CursosManager.GetCurso(1000005));
            Assert.Equal(1000001, CursosManager.GetCurso("técnico de turismo").Id);

            // Looking up an unknown name adds it as the next course, 1000002, as LoadAll then
            // shows.
            var novo = CursosManager.GetCurso("Técnico de Desporto");
            Assert.Equal(1000002, novo.Id);
            Assert.Equal(new[] { "Técnico de Informática", "Técnico de Turismo", "Técnico de Desporto" }, CursosManager.LoadAll().Select(x => x.Nome));
        }

        [Fact]
        public void UmaOfertaNovaRecebeOIdGeradoEProcuraSePeloAnoEPeloId()
        {
            var oferta = new OfertaDaRede { CodigoEscola = 645709, AnoLetivo = 2023, AnoCurricular = 1, VagasTotais = 2 };
            OfertaDaRedeStore.Save(oferta);
            OfertaDaRedeStore.Save(new OfertaDaRede { CodigoEscola = 602190, AnoLetivo = 2024, AnoCurricular = 1 });

            var guardada = Assert.Single(OfertaDaRedeStore.GetAllByYear(2023));
            Assert.Equal(645709, guardada.CodigoEscola);
            Assert.Equal(guardada.Id, oferta.Id);
            // Once saved, the offer has a nonzero Id, so saving it again updates the row and 2023
            // still has one offer.
            OfertaDaRedeStore.Save(oferta);
            Assert.Single(OfertaDaRedeStore.GetAllByYear(2023));

            guardada.VagasTotais = 3;
            OfertaDaRedeStore.Save(guardada);
            Assert.Equal(3, OfertaDaRedeStore.GetById(guardada.Id).VagasTotais);
            Assert.Single(OfertaDaRedeStore.GetAllByYear(2023));

            OfertaDaRedeStore.Delete(guardada);
            // After Delete, GetById gives null, while the 2024 offer is untouched.
            Assert.Null(OfertaDaRedeStore.GetById(guardada.Id));
            Assert.Empty(OfertaDaRedeStore.GetAllByYear(2023));
            Assert.Single(OfertaDaRedeStore.GetAllByYear(2024));
        }
    }
}
