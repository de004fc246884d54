/*
 * Two queries for one offer: a check that every first-choice candidature has been dealt with, and
 * the alphabetical names of the placed candidates.
 */
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiniCentralMatriculas.Impressoes
{
    public class ListaNominalColocadosOferta
    {
        public static bool TodasAsCandidaturasDe1OpcaoValidadas(int idOferta)
        {
            OfertaDaRede oferta = OfertaDaRedeStore.GetById(idOferta);

            List<Candidatura> lCandidaturasDaOferta = CandidaturasStore.GetCandidaturasPelaOferta(oferta.Id, false);
            // A first-choice candidature counts as dealt with when it has a positive Rating, is
            // forced or is excluded. The check passes when none falls outside those cases, and
            // also when there are no first-choice candidatures at all (0 equals 0).
            int candidaturasDaOferta1Opcao = lCandidaturasDaOferta.Count(x => (x.Rating > 0 || x.Forcado || x.CandidaturaExcluida) && x.OrdemPreferencia == 1);
            int candidaturasDaOfertaTodas1Opcao = lCandidaturasDaOferta.Count(x => x.OrdemPreferencia == 1);

            return candidaturasDaOferta1Opcao == candidaturasDaOfertaTodas1Opcao;
        }

        public static Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta.Dados GetData(int idOferta)
        {
            OfertaDaRede oferta = OfertaDaRedeStore.GetById(idOferta);
            List<Candidatura> lCandidaturasDaOferta = CandidaturasStore.GetCandidaturasPelaOferta(oferta.Id, false);

            List<Candidatura> lCandidaturasColocadas = Helper.GetCandidaturasColocadas(lCandidaturasDaOferta, oferta.VagasTotais);
            string nomeEscola = oferta.NomeEscola + " - " + oferta.Ano;
            if (oferta.AnoCurricular >= 14)
                nomeEscola = nomeEscola + " - " + oferta.NomeCurso;


            // Names are sorted with the default string comparison, and IDRelatorio is left empty.
            return new Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta.Dados()
            {
                Candidatos = lCandidaturasColocadas.Select(x => x.Cabecalho.NomeAluno).OrderBy(x => x).ToList(),
                EscolaAnoCurricularCurso = nomeEscola,
                IDRelatorio = ""
            };
        }
    }
}
