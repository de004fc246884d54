using MiniCentralMatriculas.BDObjects;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Linq;

namespace MiniCentralMatriculas.Services
{
    internal partial class CandidaturasStore
    {
        /// <summary>
        /// Obtém os hashes das candidaturas do ano letivo com linhas do ano curricular importado
        /// (pré-escolar e 1º ano contam juntos)
        /// </summary>
        public static List<CandidaturaComHash> GetHashes(int anoLetivo, int anoCurricular)
        {
            var anos = anoCurricular == 1 || anoCurricular == 5 ? new List<int> { 1, 5 } : new List<int> { anoCurricular };

            return GetCandidaturas(anoLetivo, anos)
                .GroupBy(x => x.IdCandidaturasCab)
                .Select(g => new CandidaturaComHash
                {
                    IdCandidatura = g.Key,
                    IdMatriculaDoPortal = g.First().Cabecalho.IdMatriculaDoPortal,
                    Hash = g.First().Cabecalho.CandidaturaHash,
                    HashLinhas = g.ToDictionary(x => x.OrdemPreferencia, x => x.Hash),
                    ComSeriado = g.Where(x => x.Rating > 0).ToDictionary(x => x.OrdemPreferencia, x => true)
                }).ToList();
        }

        /// <summary>
        /// Grava as candidaturas importadas: cada cabeçalho e as suas linhas. Uma linha de uma ordem
        /// que a candidatura já tem substitui a gravada; uma linha para atualizar perde o rating.
        /// </summary>
        public static void SaveCandidaturasImportacao(List<CandidaturasCab> candidaturas, int anoLetivo, int anoCurricular)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                foreach (var cab in candidaturas)
                {
                    db.Save(cab);
                    var gravadas = db.Select<Candidatura>(x => x.IdCandidaturasCab == cab.Id);
                    foreach (var linha in cab.LinhasCandidatura)
                    {
                        linha.IdCandidaturasCab = cab.Id;
                        var gravada = gravadas.FirstOrDefault(x => x.OrdemPreferencia == linha.OrdemPreferencia);
                        if (gravada != null) linha.Id = gravada.Id;
                        if (linha.ParaAtualizar) linha.Rating = 0;
                        db.Save(linha);
                    }
                }
            }
        }

        /// <summary>
        /// Obtém as linhas dos anos curriculares indicados das candidaturas do ano letivo, cada uma
        /// com o seu cabeçalho
        /// </summary>
        public static List<Candidatura> GetCandidaturas(int anoLetivo, List<int> anosCurriculares)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var cabecalhos = db.Select<CandidaturasCab>(x => x.AnoLetivo == anoLetivo).ToDictionary(x => x.Id);
                var linhas = db.Select<Candidatura>(x => anosCurriculares.Contains(x.AnoCurricular) && cabecalhos.ContainsKey(x.IdCandidaturasCab));
                linhas.ForEach(x => x.Cabecalho = cabecalhos[x.IdCandidaturasCab]);
                return linhas;
            }
        }

        /// <summary>
        /// Obtém as linhas de uma oferta (ano letivo, escola, ano curricular e curso), cada uma com o
        /// seu cabeçalho; apenasValidadas deixa só as seriadas, forçadas ou excluídas
        /// </summary>
        public static List<Candidatura> GetCandidaturasPelaOferta(int idOferta, bool apenasValidadas)
        {
            var oferta = OfertaDaRedeStore.GetById(idOferta);
            return GetCandidaturas(oferta.AnoLetivo, new List<int> { oferta.AnoCurricular })
                .FindAll(x => x.CodigoEscola == oferta.CodigoEscola && x.CodigoCurso == oferta.Curso
                    && (!apenasValidadas || x.Rating > 0 || x.Forcado || x.CandidaturaExcluida));
        }
    }
}
