using MiniCentralMatriculas.BDObjects;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiniCentralMatriculas.Services
{
    /// <summary>
    /// Store das candidaturas vindas por wizard
    /// </summary>
    internal partial class CandidaturasStore
    {

        /// <summary>
        /// Apaga uma candidatura pelo id do portal
        /// </summary>
        /// <param name="idPortal">IdMatriculaDoportal a apagar</param>
        public static void DeleteByIdPortal(string idPortal)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var cab = db.FirstOrDefault<CandidaturasCab>(x => x.IdMatriculaDoPortal == idPortal);

                // An unknown portal id is ignored silently.
                if (cab == null) return;
                // The lines are deleted before their header, so no line is left pointing to a
                // removed header.
                db.Delete<Candidatura>(x => x.IdCandidaturasCab == cab.Id);
                db.Delete<CandidaturasCab>(x => x.Id == cab.Id);
            }
        }

        /// <summary>
        /// Atualiza a candidatura com o escalão do abono de familia
        /// </summary>
        /// <param name="idPortal">Id do portal</param>
        /// <param name="abono">Escalão Abono</param>
        public static void AtualizaEscalaoAbonoFamilia(string idPortal, int abono)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var cab = db.FirstOrDefault<CandidaturasCab>(x => x.IdMatriculaDoPortal == idPortal);

                // An unknown portal id is ignored silently. SaveAluno opens its own connection,
                // separate from the one above.
                if (cab == null) return;
                cab.EscalaoAbonoFamilia = abono;
                SaveAluno(cab);
            }
        }
        /// <summary>
        /// Obtém uma candidatura pelo Id
        /// </summary>
        /// <param name="id">Id da candidatura</param>
        /// <returns>Obtém a candidatura</returns>
        public static CandidaturasCab GetCandidatura(int id)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var cab = db.GetById<CandidaturasCab>(id);

                // A missing id returns an empty header with no lines, not null.
                if (cab == null) return new CandidaturasCab();

                cab.LinhasCandidatura = db.Select<Candidatura>(x => x.IdCandidaturasCab == cab.Id);

                return cab;
            }
        }

        /// <summary>
        /// Obtém as candidaturas de um cabeçalho
        /// </summary>
        /// <param name="idCab">Id da cabeçalho das candidaturas</param>
        /// <returns>Lista das candidaturas</returns>
        public static List<Candidatura> GetCandidaturas(int idCab)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // Zero is treated as "no header" and returns an empty list without querying.
                if (idCab == 0) return new List<Candidatura>();
                return db.Select<Candidatura>(x => x.IdCandidaturasCab == idCab);
            }
        }

        /// <summary>
        /// Atualiza as candidaturas que foram colocadas no último recalculo
        /// </summary>
        /// <param name="lIdCandidaturas">Lista das candidaturas colocadas</param>
        public static void SetCandidaturasComoColocadas(List<int> lIdCandidaturas)
        {
            // An empty list would produce "in ()", which SQL Server rejects, so the method returns
            // before building the statement.
            if (!lIdCandidaturas.Any()) return;

            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // The ids are joined straight into the SQL text. The list is never empty here
                // because of the early return, so the IN clause always has at least one element.
                // For ids 4, 9 and 12 the clause becomes "id in (4, 9, 12)".
                db.ExecuteSql("update MINICM_Candidatura set ColocadoNoUltimoRecalculo = 1 where id in (" + string.Join(", ", lIdCandidaturas) + ")");
            }
        }

        /// <summary>
        /// Seta a candidatura como não colocados no ultimo recalculo
        /// </summary>
        /// <param name="lIdCandidaturas">Lista das candidaturas que não foram colocadas</param>
        public static void SetCandidaturasComoNaoColocadas(List<int> lIdCandidaturas)
        {
            // An empty list would produce "in ()", which SQL Server rejects, so the method returns
            // before building the statement.
            if (!lIdCandidaturas.Any()) return;

            using (var db = DbFactory.Get.OpenDbConnection())
            {
                db.ExecuteSql("update MINICM_Candidatura set ColocadoNoUltimoRecalculo = 0 where id in (" + string.Join(", ", lIdCandidaturas) + ")");
            }
        }



        /// <summary>
        /// Grava uma candidatura e uma linha de intenção
        /// </summary>
        /// <param name="candidatura">Candidatura a guardar</param>
        /// <param name="calcRating">Calcula o rating da candidatura</param>
        public static void SaveCandidaturaELinha(Candidatura candidatura, bool calcRating)
        {
            // The rating is computed before saving, against the offer of this school for the
            // current school year. That offer may be null if no offer matches the school code.
            if(calcRating) AlgoritmoDeSeriacao.ComputarRating(OfertaDaRedeStore.GetAllByYear(AppState.Instance.AnoLetivo).FirstOrDefault(x => x.CodigoEscola == candidatura.CodigoEscola), candidatura);

            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // The header is saved before the line, so that the line refers to a stored header.
                db.Save(candidatura.Cabecalho);
                candidatura.IdCandidaturasCab = candidatura.Cabecalho.Id;
                db.Save(candidatura);
            }
        }

        /// <summary>
        /// Atualiza o rating na candidatura (para uso nas candidaturas antigas)
        /// </summary>
        /// <param name="candidatura">Candidatura a tratar</param>
        public static void UpdateRating(Candidatura candidatura)
        {
            var oferta = OfertaDaRedeStore.GetAllByYear(AppState.Instance.AnoLetivo).FirstOrDefault(x => x.CodigoEscola == candidatura.CodigoEscola);
            // The rating is compared as text before and after recomputing. The database is written
            // only when it changed.
            var oldRating = candidatura.Rating.ToString();
            AlgoritmoDeSeriacao.ComputarRating(oferta, candidatura);
            if (oldRating == candidatura.Rating.ToString()) return;
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                db.Save(candidatura.Cabecalho);
                db.Save(candidatura);
            }
        }

        public class CandidaturasAnteriores
        {
            public int IdCandidatura { get; set; }

            public bool TemCandidaturasAnteriores { get; set; }

            public string EscolasAnteriores { get; set; }
        }

        public class TmpCandOrdem
        {
            public int Id { get; set; }

            public int IdCandidaturasCab { get; set; }

            public int OrdemPreferencia { get; set; }

            public string NomeEscola { get; set; }
        }

        internal class CandidaturaComHash
        {
            public int IdCandidatura { get; set; }

            public string IdMatriculaDoPortal { get; set; }

            public string Hash { get; set; }

            public Dictionary<int, string> HashLinhas { get; set; }

            public Dictionary<int, bool> ComSeriado { get; set; }
        }

        /// <summary>
        /// Limpa o rating na candidatura (para uso nas candidaturas antigas)
        /// </summary>
        /// <param name="IdCandidatura">Id da candidatura a limpar</param>
        public static void LimparRating(int IdCandidatura)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var candidatura = db.FirstOrDefault<Candidatura>(x => x.Id == IdCandidatura);
                // FirstOrDefault returns null for an unknown id, and the next line would then
                // throw.
                candidatura.Rating = 0;
                db.Save(candidatura);
            }
        }

        /// <summary>
        /// Grava os alunos irmaos de uma candidatura
        /// </summary>
        /// <param name="IdCandidatura">Id da candidatura</param>
        /// <param name="lFkIrmaos">Lista dos alunos irmãos</param>
        public static void SaveIrmaos(int IdCandidatura, List<int> lFkIrmaos)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var candidatura = db.FirstOrDefault<Candidatura>(x => x.Id == IdCandidatura);
                // FirstOrDefault returns null for an unknown id, and the next line would then
                // throw. The whole list of siblings replaces the previous one.
                candidatura.FKAlunoDosIrmaos = lFkIrmaos;

                db.Save(candidatura);
            }
        }

        /// <summary>
        /// Grava as sinalizações nee de uma candidatura
        /// </summary>
        /// <param name="IdCandidaturaCab">Id do cabeçalho da candidatura</param>
        /// <param name="cei">flag ceI</param>
        /// <param name="redutor">flag redutor</param>
        public static void SaveSinalizacoesNEE(int IdCandidaturaCab, bool cei, bool redutor)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                var candidatura = db.FirstOrDefault<CandidaturasCab>(x => x.Id == IdCandidaturaCab);
                // FirstOrDefault returns null for an unknown header id, and the next line would
                // then throw.
                candidatura.NeeCei = cei;
                candidatura.NeeReduzTurma = redutor;

                db.Save(candidatura);
            }
        }

        /// <summary>
        /// Grava os dados complementares do aluno depois da inscrição validada
        /// </summary>
        /// <param name="candidaturaCab">Aluno a gravar</param>
        public static void SaveAluno(CandidaturasCab candidaturaCab)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
                db.Save(candidaturaCab);
        }

        #region Candidatos não colocados

        /// <summary>
        /// Obtém o número de candidaturas da lista que não tem colocação
        /// </summary>
        /// <param name="lCandidaturas">Lista de candidaturas a verificar</param>
        /// <returns></returns>
        public static int GetNumeroCandidaturasNaoColocadas(List<int> lCandidaturas)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // An empty list would produce "in ()", which SQL Server rejects, so it returns
                // zero first.
                if (!lCandidaturas.Any()) return 0;

                // Counts only rows whose OrdemPreferencia equals the highest preference order of
                // their own header. So each candidate is counted once, through their last-ranked
                // choice, whatever other ids of the same header are in the list.
                var sql = @"select count(c.Id) from MINICM_Candidatura c 
                    join MINICM_CandidaturasCab b on IdCandidaturasCab = b.Id 
                    where c.Id in ("+ lCandidaturas.ToCsv() + @") and OrdemPreferencia = 
                    (select max(OrdemPreferencia) from MINICM_Candidatura cx where cx.IdCandidaturasCab = c.IdCandidaturasCab) ";

                return db.GetScalar<int>(sql);

            }
        }

        /// <summary>
        /// Obtém a lista dos candidatos que não foram colocados na escola em questão
        /// </summary>
        /// <param name="lCandidaturas">Lista das candidaturas que não tem lugar na escola</param>
        /// <param name="oferta">Oferta que corresponde à escola das candidaturas</param>
        /// <returns></returns>
        public static List<CandidatoEEeContactos> GetCandidatosNaoColocados(List<Candidatura> lCandidaturas, OfertaDaRede oferta)
        {
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // Takes every other offer of the same curricular year and school year, excluding
                // this offer itself by Id.
                var lOfertasComEsteAno = db.Select<OfertaDaRede>(x => x.AnoCurricular == oferta.AnoCurricular && x.AnoLetivo == oferta.AnoLetivo && x.Id != oferta.Id);

                var lIdCandCab = new List<int>();

                foreach (var o in lOfertasComEsteAno)
                {
                    var lCandidaturasDaOferta = GetCandidaturasPelaOferta(o.Id, true);

                    // The placed applications of each other offer are limited by that offer's
                    // VagasTotais. Only their header ids are kept, so a candidate placed anywhere
                    // else is dropped below.
                    lIdCandCab.AddRange(Helper.GetCandidaturasColocadas(lCandidaturasDaOferta, o.VagasTotais).Select(x => x.IdCandidaturasCab));
                }

                //Candidaturas que quer esta escola mas que já não tem vaga
                lCandidaturas.RemoveAll(x => lIdCandCab.Contains(x.IdCandidaturasCab));

                if (!lCandidaturas.Any()) return new List<CandidatoEEeContactos>();

                // The "distinct" and the match on the highest OrdemPreferencia leave one row per
                // candidate. If the contact fields match but Rating differs, two rows are still
                // possible.
                var sql = @"select distinct b.NomeAluno, b.NomeEncEduc, b.TelemovelEE, b.TelefoneEE, b.EmailEE, b.DataNascimento, c.Rating 
                    from MINICM_Candidatura c 
                    join MINICM_CandidaturasCab b on IdCandidaturasCab = b.Id 
                    where c.Id in (" + lCandidaturas.Select(x => x.Id).ToCsv() + @") and OrdemPreferencia = 
                    (select max(OrdemPreferencia) from MINICM_Candidatura cx where cx.IdCandidaturasCab = c.IdCandidaturasCab) ";

                return db.SqlList<CandidatoEEeContactos>(sql);

            }
        }

        internal class CandidatoEEeContactos
        {
            public string NomeAluno { get; set; }
            public string NomeEncEduc { get; set; }
            /// <summary>
            /// Phone numbers are held as int. Any value that does not fit an int cannot be mapped
            /// here.
            /// </summary>
            public int TelemovelEE { get; set; }
            public int TelefoneEE { get; set; }
            public string EmailEE { get; set; }

            public DateTime DataNascimento { get; set; }

            /// <summary>
            /// BigInteger is used so the rating read from SQL fits without overflow.
            /// </summary>
            public System.Numerics.BigInteger Rating { get; set; }
        }

        #endregion Candidatos não colocados
    }

}
