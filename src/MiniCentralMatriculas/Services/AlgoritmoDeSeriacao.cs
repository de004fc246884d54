using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.CriteriosDeColocacao;

namespace MiniCentralMatriculas.Services
{
    /// <summary>
    /// Seriação das candidaturas pelos critérios de colocação, por ordem de prioridade
    /// </summary>
    static class AlgoritmoDeSeriacao
    {
        static readonly List<ICriterioColocacao> CriteriosPreEscolar = new List<ICriterioColocacao>
        {
            new CandidatoFrequentouEscolaNoAnoAnterior(),
            new CandidatoNaoTardioTem5AnosEm31Dez(),
            new CandidatoNaoTardioTem4AnosEm31Dez(),
            new CandidatoNaoTardioTem3AnosEm15Set(),
            new CandidatoNaoTardioTem3AnosEm31Dez(),
            new CandidatoTem5AnosEm31Dez(),
            new CandidatoTem4AnosEm31Dez(),
            new CandidatoTem3AnosEm15Set(),
            new CandidatoTem3AnosEm31Dez(),
            new CandidatoBeneficiarioDeAse(),
            new CandidatoMaisNovoEmDias()
        };

        static readonly List<ICriterioColocacao> CriteriosOutrosAnos = new List<ICriterioColocacao>
        {
            new CandidatoFrequentouEscolaNoAnoAnterior(),
            new CandidatoNaoTardio(),
            new CandidatoBeneficiarioDeAse(),
            new CandidatoMaisNovoEmDias()
        };

        /// <summary>
        /// Critérios em vigor para o ano curricular, por ordem de prioridade
        /// </summary>
        public static List<ICriterioColocacao> GetCriterios(int anoCurricular)
        {
            return (anoCurricular == 1 ? CriteriosPreEscolar : CriteriosOutrosAnos).Where(x => !x.Descontinuado).ToList();
        }

        /// <summary>
        /// Calcula o rating da candidatura: "1" seguido do resultado de cada critério
        /// </summary>
        public static void ComputarRating(OfertaDaRede oferta, Candidatura c)
        {
            c.Rating = BigInteger.Parse("1" + string.Concat(GetCriterios(c.AnoCurricular).Select(x => x.Calcular(c, oferta))));
        }
    }
}
