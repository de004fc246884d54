using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MiniCentralMatriculas.Services;
using ServiceStack.DataAnnotations;

namespace MiniCentralMatriculas.BDObjects
{
    /// <summary>
    /// Linha de preferência de uma candidatura (tabela MINICM_Candidatura): uma escola e curso, pela
    /// ordem de preferência, do cabeçalho IdCandidaturasCab.
    /// </summary>
    [Schema("dbo")]
    [Alias("MINICM_Candidatura")]
    class Candidatura
    {
        /// <summary>
        /// Justificação gravada numa colocação que o próprio ficheiro indica
        /// </summary>
        public const string ForcadosDoFicheiro = "Colocação indicada no ficheiro importado";

        [AutoIncrement]
        public int Id { get; set; }
        public int IdCandidaturasCab { get; set; }
        public int OrdemPreferencia { get; set; }
        public int CodigoEscola { get; set; }
        public string NomeEscola { get; set; }
        public int AnoCurricular { get; set; }
        public int CodigoCurso { get; set; }
        public string NomeCurso { get; set; }
        public bool CursoProfissional { get; set; }
        public List<string> DisciplinasDesejadas { get; set; }
        public bool TemIrmaosNaEscola { get; set; }
        public List<int> FKAlunoDosIrmaos { get; set; }
        /// <summary>
        /// Hierarquia dada pelos critérios de colocação; 0 = ainda não seriada
        /// </summary>
        public BigInteger Rating { get; set; }
        public bool Forcado { get; set; }
        public string JustificacaoForcado { get; set; }
        public bool CandidaturaExcluida { get; set; }
        public bool ColocadoNoUltimoRecalculo { get; set; }
        public bool MudouDeCurso { get; set; }
        public string Hash { get; set; }
        public bool PerdeSeriacao { get; set; }
        public bool ParaAtualizar { get; set; }

        /// <summary>
        /// Cabeçalho da candidatura, preenchido pelas leituras da store
        /// </summary>
        [Ignore]
        public CandidaturasCab Cabecalho { get; set; }

        /// <summary>
        /// Descrição breve do primeiro critério, pela ordem da seriação, que distingue esta linha da
        /// linha seriada logo abaixo dela na lista; "" quando não há nenhum.
        /// </summary>
        public string CriterioDesempateSeguinte(List<Candidatura> linhas)
        {
            if (Rating == 0) return "";

            var seriadas = linhas.Where(x => x.Rating > 0).OrderByDescending(x => x.Rating).ToList();
            int posicao = seriadas.IndexOf(this);
            if (posicao < 0 || posicao == seriadas.Count - 1) return "";

            var seguinte = seriadas[posicao + 1];
            var criterio = AlgoritmoDeSeriacao.GetCriterios(AnoCurricular)
                .FirstOrDefault(x => x.Calcular(this, null) != x.Calcular(seguinte, null));
            return criterio == null ? "" : criterio.DescricaoBreve;
        }
    }
}
