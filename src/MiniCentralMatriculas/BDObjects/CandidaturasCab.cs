/*
 * Maps one row of dbo.MINICM_CandidaturasCab through OrmLite: the header of an application,
 * holding the student's identity and address, parents, guardian contacts and previous-year data.
 * Its lines sit in LinhasCandidatura, which is not a column, so they are loaded and saved apart
 * from the header. The constructor gives most fields defaults, and three helpers join address
 * parts into one line of text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;

namespace MiniCentralMatriculas.BDObjects
{
    [Schema("dbo")]
    [Alias("MINICM_CandidaturasCab")]
    class CandidaturasCab
    {
        /// <summary>
        /// Left at 0 by the constructor so that the database assigns the real value on insert.
        /// </summary>
        [AutoIncrement]
        public int Id { get; set; }
        [StringLength(50)]
        public string NumeroDeIdentificacao { get; set; }
        [StringLength(255)]
        public string NomeAluno { get; set; }
        public string Apelido { get; set; }
        public int Fk_Aluno { get; set; }
        public int Processo { get; set; }
        [StringLength(500)]
        public string MoradaAluno { get; set; }
        [StringLength(50)]
        public string CodigoPostalAluno { get; set; }
        [StringLength(500)]
        public string LocalidadeAluno { get; set; }
        /// <summary>
        /// Defaults to DateTime.Now in the constructor, so an unset birth date looks like a real
        /// date instead of DateTime.MinValue.
        /// </summary>
        public DateTime DataNascimento { get; set; }
        public bool NeeReduzTurma { get; set; }
        public bool NeeCei { get; set; }
        public bool NEEDeclarado { get; set; }
        public string PaiNome { get; set; }
        public string PaiApelido { get; set; }
        public string MaeNome { get; set; }
        public string MaeApelido { get; set; }
        [StringLength(50)]
        public string TelefoneEE { get; set; }
        [StringLength(50)]
        public string TelemovelEE { get; set; }
        [StringLength(500)]
        public string EmailEE { get; set; }
        /// <summary>
        /// Also defaults to the construction time, which stands as the entry date unless it is
        /// overwritten.
        /// </summary>
        public DateTime DataEntrada { get; set; }
        public int AnoLetivo { get; set; }
        [StringLength(255)]
        public string IdMatriculaDoPortal { get; set; }
        public int CodAnoAnterior { get; set; }
        public bool PaisEstudantesMenores { get; set; }
        public bool PaisEstudantesMenoresConfirmado { get; set; }

        public int CodigoAgrupamentoAnoAnterior { get; set; }
        public int CodigoEscolaAnoAnterior { get; set; }
        public bool CandidaturaTardia { get; set; }
        public int ParentescoEncEduc { get; set; }
        [StringLength(255)]
        public string NomeEncEduc { get; set; }
        public int TipoDocIDEncEduc { get; set; }
        [StringLength(255)]
        public string DocumentoIDEncEduc { get; set; }
        [StringLength(500)]
        public string MoradaResidenciaEncEduc { get; set; }
        [StringLength(50)]
        public string CodigoPostalResidenciaEncEduc { get; set; }
        [StringLength(500)]
        public string LocalidadeResidenciaEncEduc { get; set; }
        [StringLength(500)]
        public string MoradaTrabalhoEncEduc { get; set; }
        [StringLength(50)]
        public string CodigoPostalTrabalhoEncEduc { get; set; }
        [StringLength(500)]
        public string LocalidadeTrabalhoEncEduc { get; set; }
        public int EscalaoAbonoFamilia { get; set; }
        public bool EscalaoAbonoFamiliaConfirmado { get; set; }
        public bool EncarregadoDelegadoNaoResidente { get; set; }

        public string CandidaturaHash { get; set; }

        /// <summary>
        /// Ignored by OrmLite, so it gets no column; reading a header leaves only the empty list
        /// from the constructor until the lines are fetched by IdCandidaturasCab.
        /// </summary>
        [Ignore]
        public List<Candidatura> LinhasCandidatura { get; set; }


        /// <summary>
        /// Fields it does not set, such as Apelido, MoradaAluno, parent names, phones, email and
        /// CandidaturaHash, stay null.
        /// </summary>
        public CandidaturasCab()
        {
            this.Id = 0;
            // Starts as "0", not as an empty string.
            this.NumeroDeIdentificacao = "0";
            this.NomeAluno = "";
            this.DataNascimento = DateTime.Now;
            this.NeeReduzTurma = false;
            this.NeeCei = false;
            this.DataEntrada = DateTime.Now;
            this.AnoLetivo = 0;
            this.IdMatriculaDoPortal = "";
            this.PaisEstudantesMenores = false;
            this.CodigoAgrupamentoAnoAnterior = 0;
            this.CodigoEscolaAnoAnterior = 0;
            this.NomeEncEduc = "";
            this.TipoDocIDEncEduc = 0;
            this.DocumentoIDEncEduc = "";
            this.MoradaResidenciaEncEduc = "";
            this.CodigoPostalResidenciaEncEduc = "";
            this.LocalidadeResidenciaEncEduc = "";
            this.MoradaTrabalhoEncEduc = "";
            this.CodigoPostalTrabalhoEncEduc = "";
            this.LocalidadeTrabalhoEncEduc = "";
            this.LinhasCandidatura = new List<Candidatura>();
            
        }

        /// <summary>
        /// Joins the parts as "street, postcode locality": "Rua A 1", "4000-100" and "Porto" give
        /// "Rua A 1, 4000-100 Porto". A null part becomes empty text.
        /// </summary>
        public string GetMoradaCompletaResidenciaAluno()
        {
            return $"{MoradaAluno}, {CodigoPostalAluno} {LocalidadeAluno}";
        }

        public string GetMoradaCompletaResidenciaEncEdu()
        {
            // On a new object all three fields are "", so the result is a comma followed by two
            // spaces.
            return $"{MoradaResidenciaEncEduc}, {CodigoPostalResidenciaEncEduc} {LocalidadeResidenciaEncEduc}";
        }

        public string GetMoradaCompletaTrabalhoEncEdu()
        {
            return $"{MoradaTrabalhoEncEduc}, {CodigoPostalTrabalhoEncEduc} {LocalidadeTrabalhoEncEduc}";
        }



    }
}
