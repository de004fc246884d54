using System.Collections.Generic;
using System.Linq;
using MiniCentralMatriculas.BDObjects;

namespace MiniCentralMatriculas.Services
{
    static class Helper
    {
        /// <summary>
        /// Candidaturas colocadas numa oferta: todas as forçadas e depois os ratings mais altos das
        /// seriadas e não excluídas, até preencher as vagas. Devolve as mesmas instâncias recebidas.
        /// </summary>
        public static List<Candidatura> GetCandidaturasColocadas(List<Candidatura> candidaturas, int vagas)
        {
            var colocadas = candidaturas.Where(x => x.Forcado).ToList();
            colocadas.AddRange(candidaturas.Where(x => !x.Forcado && !x.CandidaturaExcluida && x.Rating > 0)
                .OrderByDescending(x => x.Rating)
                .Take(vagas - colocadas.Count));
            return colocadas;
        }
    }
}
