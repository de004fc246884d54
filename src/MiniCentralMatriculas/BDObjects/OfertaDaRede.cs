/*
 * Maps one row of dbo.MINICM_OfertaDaRede through OrmLite: a school's offer of a course and
 * curricular year in one school year, with its class count and total places.
 */
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using System.ComponentModel.DataAnnotations;

namespace MiniCentralMatriculas.BDObjects
{
    [Schema("dbo")]
    [Alias("MINICM_OfertaDaRede")]
    class OfertaDaRede
    {
        [AutoIncrement]
        public int Id { get; set; }

        public int CodigoEscola { get; set; }

        [StringLength(500)]
        public string NomeEscola { get; set; }

        public int AnoLetivo { get; set; }


        public int AnoCurricular { get; set; }
        [StringLength(500)]
        public string Ano { get; set; }
        public int Curso { get; set; }
        [StringLength(500)]
        public string NomeCurso { get; set; }
        /// <summary>
        /// The database defaults these two counts to 0, so a row inserted without them reads as no
        /// classes and no places.
        /// </summary>
        [Default(typeof(int), "0")]
        public int NrTurmas { get; set; }
        [Default(typeof(int), "0")]
        public int VagasTotais { get; set; }
        [StringLength(1000)]
        public string Observacoes{ get; set; }
    }
}
