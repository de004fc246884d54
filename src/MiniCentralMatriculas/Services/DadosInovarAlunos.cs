/*
 * Plain data classes that carry student, sibling, application-complement and school records
 * between the student service and the enrolment code. They hold only settable properties and no
 * logic, so any validation or defaulting happens in whoever fills them.
 */
using System;

using MiniCentralMatriculas.Impressoes;

using Relatorios.Alunos.ListaDeEsperaCandidatosAOferta;
using Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta;

using InovarMais.Core.Shared;

namespace MiniCentralMatriculas.Services
{
    /// <summary>
    /// Sibling record returned by the sibling lookups, whether they search by student key, by
    /// process number or by student and guardian name.
    /// </summary>
    public class DadosIrmao
    {
        public int processo { get; set; }
        public int fkAluno { get; set; }
        public string nome { get; set; }
        public string turma { get; set; }
        public int ano { get; set; }
        public string ee { get; set; }
        public string pai { get; set; }
        public string mae { get; set; }
        public string StatusMessage { get; set; }
    }

    public class DadosAluno
    {
        public int fkAluno { get; set; }
        public int processo { get; set; }

        public int nif { get; set; }
        public string cc { get; set; }
        public string nome { get; set; }
        public string pai { get; set; }
        public string mae { get; set; }
        public DateTime dataNascimento { get; set; }
        public string morada { get; set; }
        public int IdAnoAnterior { get; set; }
        public int EscalaoAbonoFamilia { get; set; }
        public int CodigoEscolaAnoAnterior { get; set; }
        public bool Reduz { get; set; }
        public bool CEI { get; set; }
    }

    /// <summary>
    /// Extra application data looked up by identity document; several fields repeat those in
    /// DadosAluno, and NID and PkAluno link a result back to its document and student.
    /// </summary>
    public class ComplementoCandidatura
    {
        public string NID { get; set; }
        public int IdAnoAnterior { get; set; }
        public int Processo { get; set; }
        public int PkAluno { get; set; }
        public int EscalaoAbonoFamilia { get; set; }
        public int CodigoEscolaAnoAnterior { get; set; }
        public bool Reduz { get; set; }
        public bool CEI { get; set; }
    }

    /// <summary>
    /// School code and name pair returned by the school list methods.
    /// </summary>
    public class Escola
    {
        public int CodEscola { get; set; }
        public string NomeEscola { get; set; }
    }

}
