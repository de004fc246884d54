/*
 * Builds the data for a placement report of one offer: a header with school, course, vacancies and
 * totals, plus one line per candidature. DaReportDaOferta is the entry point. It first maps each
 * candidate placed in any of the other given offers to a note. It then loads this offer's
 * candidatures, works out the placed ones with Helper.GetCandidaturasColocadas, and fills the
 * header through SetDados. Lines are added in descending Rating order, and the totals counted in
 * that loop are written last by SetTotais. The file-name methods read header fields, so they give
 * a useful name only after SetDados has run.
 */
using InovarMais.Core.Extensions.Collections;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace MiniCentralMatriculas.Impressoes
{
    public class Colocacoes
    {
        public ColocacoesENaoColocacoesDaOferta_Construtor DadosEscola { get; set; }
        public List<ColocacoesENaoColocacoesDaOferta_Formula> DadosCandidaturas { get; set; }

        public Colocacoes()
        {
            DadosEscola = new ColocacoesENaoColocacoesDaOferta_Construtor();
            DadosCandidaturas = new List<ColocacoesENaoColocacoesDaOferta_Formula>();
        }

        private void SetTotais(int TotalNaoColocados, int TotalColocados, int TotalInvalidos, int TotalColocadosOutraOpcao)
        {
            DadosEscola.TotalColocados = TotalColocados.ToString();
            DadosEscola.TotalColocadosEmOutraOferta = TotalColocadosOutraOpcao.ToString();
            DadosEscola.TotalInvalidos = TotalInvalidos.ToString();
            DadosEscola.TotalNaoColocados = TotalNaoColocados.ToString();
        }

        private void SetDados(OfertaDaRede Oferta)
        {
            DadosEscola.Escola = Oferta.NomeEscola;
            DadosEscola.CursoEAno = Oferta.NomeCurso + ": " + Oferta.Ano;
            DadosEscola.Vagas = Oferta.VagasTotais.ToString();

            // Reads the candidatures and placements again instead of reusing those
            // DaReportDaOferta holds, so the per-preference totals come from a second read of the
            // store.
            List<Candidatura> lCandidaturasOferta = CandidaturasStore.GetCandidaturasPelaOferta(Oferta.Id, false);
            List<Candidatura> Colocados = Helper.GetCandidaturasColocadas(lCandidaturasOferta, Oferta.VagasTotais);
            List<int> listOrdemPref = Colocados.Select(x => x.OrdemPreferencia).Distinct().ToList();
            // Counts placed candidates for preferences 1 to 5 into slots 0 to 4, and other
            // preference numbers are not counted; for example, placed preferences 1, 1 and 3 give
            // 2, 0, 1, 0, 0.
            for (int i = 1; i < 6; i++)
            {
                if (listOrdemPref.Contains(i))
                {
                    DadosEscola.TotaisPref[i - 1] = Colocados.Count(x => x.OrdemPreferencia == i);
                }
                else
                {
                    DadosEscola.TotaisPref[i - 1] = 0;
                }
            }
        }

        private void SetLinhaColocacoes(int opcao, string info, string nomeAluno, string nid, string rt, string c, string situacao, DateTime dataNascimento,
            string criterio, string desempate, Boolean ColocadaPorForcaMaior)
        {
            // Appends one line, so lines keep the order in which DaReportDaOferta makes its calls.
            ColocacoesENaoColocacoesDaOferta_Formula mLinha = new ColocacoesENaoColocacoesDaOferta_Formula();
            mLinha._DataNascimento = dataNascimento;
            mLinha.Info = info;
            mLinha.NIF = nid;
            mLinha.NomeAluno = nomeAluno;
            mLinha.Opcao = opcao;
            mLinha.RT = rt;
            mLinha.Situacao = situacao;
            mLinha.C = c;
            mLinha.Criterio = criterio;
            mLinha.ColocadaPorForcaMaior = ColocadaPorForcaMaior;
            DadosCandidaturas.Add(mLinha);
        }

        public string GetNomeFicheiro()
        {
            return GetNomeFicheiroCommon("pdf");
        }

        public string GetNomeFicheiroExcel()
        {
            return GetNomeFicheiroCommon("xls");
        }

        private string GetNomeFicheiroCommon(string extensao)
        {
            // For example, Escola "X" and CursoEAno "Y: 1" give "X_Y: 1.pdf".
            return DadosEscola.Escola + "_" + DadosEscola.CursoEAno + "." + extensao;
        }

        internal static Colocacoes DaReportDaOferta(OfertaDaRede Oferta, List<OfertaDaRede> outrasOfertas)
        {
            int TotalColocados = 0, TotalNaoColocados = 0, TotalInvalidos = 0, TotalColocadosOutraOpcao = 0;
            // Keyed by identification number. If a candidate is placed in more than one other
            // offer, the offer later in outrasOfertas overwrites the earlier note.
            Dictionary<string, string> dictColocadosOutrasOps = new Dictionary<string, string>();
            foreach (OfertaDaRede o in outrasOfertas)
            {
                List<Candidatura> lCandidaturasDaOferta_Outra = CandidaturasStore.GetCandidaturasPelaOferta(o.Id, false);
                List<Candidatura> Colocados = Helper.GetCandidaturasColocadas(lCandidaturasDaOferta_Outra, o.VagasTotais);
                foreach (Candidatura c in Colocados)
                {
                    dictColocadosOutrasOps[c.Cabecalho.NumeroDeIdentificacao] = "Colocado: " + o.NomeEscola.Encurtar() + " (" + c.OrdemPreferencia + "ª Opção)";
                }
            }
            List<Candidatura> lCandidaturasDaOferta = CandidaturasStore.GetCandidaturasPelaOferta(Oferta.Id, false);
            List<Candidatura> lCandidaturasColocadas = Helper.GetCandidaturasColocadas(lCandidaturasDaOferta, Oferta.VagasTotais);

            Colocacoes data = new Colocacoes();
            data.SetDados(Oferta);

            foreach (Candidatura c in lCandidaturasDaOferta.OrderByDescending(c => c.Rating))
            {
                string nid = c.Cabecalho.NumeroDeIdentificacao;
                string rt = c.Cabecalho.NeeReduzTurma ? "Sim" : "";
                string info = dictColocadosOutrasOps.Try(nid, "");
                string situacao = "";
                string criterio = "";

                // Placed candidatures are marked C and counted whether or not they are also placed
                // elsewhere.
                if (lCandidaturasColocadas.Contains(c))
                {
                    TotalColocados++;
                    situacao = "C";
                }
                else
                {
                    // Counted apart from the branches below, so a candidate placed elsewhere is
                    // also counted here as not placed or invalid.
                    if (info != "") TotalColocadosOutraOpcao++;
                    // A positive Rating or an exclusion gives a blank situation, and Rating 0
                    // without exclusion gives NA. A negative Rating that is not excluded matches
                    // neither branch and enters no total.
                    if (c.Rating > 0 || c.CandidaturaExcluida)
                    {
                        situacao = "";
                        TotalNaoColocados++;
                    }
                    else if (c.Rating == 0)
                    {
                        situacao = "NA";
                        TotalInvalidos++;
                    }
                }
                // The local criterio, always empty, fills column C, while the next tie-break
                // criterion is computed twice and passed as both criterio and desempate.
                // ColocadaPorForcaMaior is false for every line built here.
                data.SetLinhaColocacoes(c.OrdemPreferencia, info, c.Cabecalho.NomeAluno, nid, rt, criterio,
                    situacao, c.Cabecalho.DataNascimento, c.CriterioDesempateSeguinte(lCandidaturasDaOferta), c.CriterioDesempateSeguinte(lCandidaturasDaOferta), false);
            }
            data.SetTotais(TotalNaoColocados, TotalColocados, TotalInvalidos, TotalColocadosOutraOpcao);

            return data;
        }


        /// <summary>
        /// One report line per candidature.
        /// </summary>
        public class ColocacoesENaoColocacoesDaOferta_Formula
        {
            public string C { get; set; }
            public Boolean ColocadaPorForcaMaior { get; set; }
            public string Criterio { get; set; }
            public string DataNascimento { get; set; }
            public string Info { get; set; }
            public string NIF { get; set; }
            public string NomeAluno { get; set; }
            public int Opcao { get; set; }
            public string RT { get; set; }
            public string Situacao { get; set; }
            public DateTime _DataNascimento { get; set; }
        }

        /// <summary>
        /// Report header; every total is held as a string.
        /// </summary>
        public class ColocacoesENaoColocacoesDaOferta_Construtor
        {
            public ColocacoesENaoColocacoesDaOferta_Construtor()
            {
                TotaisPref = new int[5];
            }

            public string Agrupamento { get; set; }

            public string AreaInfluencia { get; set; }

            public string CursoEAno { get; set; }

            public string Escola { get; set; }

            public string TotalColocados { get; set; }

            public string TotalColocadosEmOutraOferta { get; set; }

            public string TotalInvalidos { get; set; }

            public string TotalNaoColocados { get; set; }

            public string Vagas { get; set; }

            /// <summary>
            /// Five slots, one for each preference from 1 to 5, filled by SetDados.
            /// </summary>
            public int[] TotaisPref;
        }
    }
}
