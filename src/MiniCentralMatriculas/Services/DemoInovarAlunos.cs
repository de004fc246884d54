/*
 * Implements IInovarAlunosService with fixed in-memory answers. Lookups return constant objects
 * whatever arguments they receive, CanEdit and CanViewRGPD report true, and CanView, FindStudent,
 * logging, report delivery and Excel delivery throw NotSupportedException. The class also adds
 * overloads that the interface does not declare. Some of these return data where the matching
 * interface member throws, so results depend on whether a caller holds the concrete type or the
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Data;

using MiniCentralMatriculas.Impressoes;

using InovarMais.Core.Shared;

using Relatorios.Alunos.ListaDeEsperaCandidatosAOferta;
using Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta;

namespace MiniCentralMatriculas.Services
{
    /// <summary>
    /// Through the interface, only the members declared there are reachable. The extra
    /// GetBrotherInfo(int), SendExcel(DataTable), SendRptDGEstE, the one-argument SendRpt overloads
    /// and LogRGPD with an int tax number need the concrete type.
    /// </summary>
    class DemoInovarAlunos : IInovarAlunosService
    {
        public List<Escola> GetEscolas()
        {
            // A new list is built on every call. All eight entries carry the same NomeEscola, so
            // only CodEscola tells them apart, and any lookup by name matches all eight.
            return new List<Escola>()
            {
                new Escola() { CodEscola = 645709, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 602190, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 171177, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 310165, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 252013, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 250041, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 242780, NomeEscola = "Escola 402515" },
                new Escola() { CodEscola = 402084, NomeEscola = "Escola 402515" }
            };
        }
        public int GetAnoLetivo()
        {
            return 2023;
        }

        /// <summary>
        /// Any caller that looks up a student through the interface gets NotSupportedException.
        /// </summary>
        public int FindStudent(int nif, string cc, string nome, DateTime nascimento)
        {
            throw new NotSupportedException();
        }

        public bool CanEdit()
        {
            return true;
        }

        /// <summary>
        /// Unlike CanEdit and CanViewRGPD, this permission check throws rather than returning a
        /// value.
        /// </summary>
        public bool CanView()
        {
            throw new NotSupportedException();
        }

        public bool CanViewRGPD()
        {
            return true;
        }

        /// <summary>
        /// Both logging members throw, so a caller that logs inside an error handler raises a
        /// second exception there.
        /// </summary>
        public void LogInfo(string msg)
        {
            throw new NotSupportedException();
        }

        public void LogError(string msg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The processo argument is ignored. The result always reports processo 12345, and fkAluno,
        /// IdAnoAnterior, EscalaoAbonoFamilia, CodigoEscolaAnoAnterior, Reduz and CEI keep their
        /// default zero or false.
        /// </summary>
        public DadosAluno GetStudentInfo(int processo)
        {
            return new DadosAluno
            {
                processo = 12345,
                cc = "123CC123",
                dataNascimento = new DateTime(2005, 5, 5),
                mae = "Nome da mãe",
                morada = "morada do puto",
                nif = 123456789,
                nome = "nombre",
                pai = "pai do ninho"
            };
        }

        /// <summary>
        /// Not part of the interface. It ignores its argument and returns fkAluno 1.
        /// </summary>
        public DadosIrmao GetBrotherInfo(int fkAluno)
        {
            return new DadosIrmao()
            {
                 ano = 5,
                 ee = "EE",
                 fkAluno = 1,
                 mae = "mae",
                 nome = "nome guardado",
                 pai = "pai",
                 processo = 12345,
                 turma = "1.º A"
            };
        }

        /// <summary>
        /// Echoes the requested processo and ignores anoLetivo and codEscola. For example,
        /// GetBrotherInfoByProcesso(777, x, y) returns processo 777 with fkAluno 2.
        /// </summary>
        public DadosIrmao GetBrotherInfoByProcesso(int processo, int anoLetivo, int codEscola)
        {
            return new DadosIrmao()
            {
                ano = 5,
                ee = "EE",
                fkAluno = 2,
                mae = "mae",
                nome = "nome por processo",
                pai = "pai",
                processo = processo,
                turma = "1.º A"
            };
        }

        public int GetAgrupamento()
        {
            return 1;
        }

        /// <summary>
        /// This is the overload the interface declares, and it throws, while the one-argument
        /// overload above returns data.
        /// </summary>
        public DadosIrmao GetBrotherInfo(int fkAluno, int anoLetivo)
        {
            throw new NotSupportedException();
        }

        public void SendExcel(DataTable dt, string nome)
        {
            throw new NotSupportedException();
        }

        public void SendRptColocacoesEscola(Colocacoes dt)
        {
            throw new NotSupportedException();
        }

        public void SendRptDGEstE(List<string> html)
        {
            throw new NotSupportedException();
        }

        public void SendRptListaNominal(Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta.Dados dados)
        {
            throw new NotSupportedException();
        }

        public void SendRptListaEspera(Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados dados)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing. The interface's LogRGPD overload, which takes a string nID, throws
        /// instead.
        /// </summary>
        public void LogRGPD(int idAluno, string nome, int nfiscal, List<string> listaDadosExtra) { }
        public void SendRptColocacoesEscola(Colocacoes dt, DownloadContentType formato)
        {
            throw new NotSupportedException();
        }

        public void SendRptListaNominal(Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta.Dados dados, DownloadContentType formato)
        {
            throw new NotSupportedException();
        }

        public void SendRptListaEspera(Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados dados, DownloadContentType formato)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns an empty list whatever documents are passed, so no application ever gets
        /// complement data.
        /// </summary>
        public List<ComplementoCandidatura> GetComplementoCandidatura(List<string> docIdent)
        {
            return new List<ComplementoCandidatura>();
        }

        public void LogRGPD(int idAluno, string nome, string nID, List<string> listaDadosExtra)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Ignores all four filters and returns a single match with fkAluno 3.
        /// </summary>
        public List<DadosIrmao> SearchBrothers(int anoLetivo, int codEscola, string nomeAluno, string nomeEE)
        {
            var retorno = new List<DadosIrmao>();
            DadosIrmao d = new DadosIrmao();
            d.ano = 5;
            d.ee = "EE";
            d.fkAluno = 3;
            d.mae = "mae";
            d.nome = "nome pesquisa automatica";
            d.pai = "pai";
            d.processo = 12345;
            d.turma = "1.º A";
            retorno.Add(d);
            return retorno;
        }

        public void SendExcel(byte[] file, string fileName)
        {
            throw new NotSupportedException();
        }

        public string GetUserName()
        {
            return "UTILIZADOR_DEMO";
        }

        /// <summary>
        /// Returns the same eight schools as GetEscolas. The private school list is empty.
        /// </summary>
        public List<Escola> GetAllEscolas()
        {
            return GetEscolas();
        }

        public List<Escola> GetAllEscolasPrivadas()
        {
            return new List<Escola>();
        }

        /// <summary>
        /// This code also appears in the GetEscolas list. It is separate from GetAgrupamento, which
        /// returns 1.
        /// </summary>
        public int GetCodigoAgrupamento()
        {
            return 171177;
        }

    }
}
