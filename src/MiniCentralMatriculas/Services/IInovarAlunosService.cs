/*
 * Contract the enrolment module uses to reach the host student system. It covers the current
 * school year and agrupamento, school lists, student and sibling lookups, application complements,
 * delivery of reports and Excel files, access checks, logging and RGPD audit records.
 * DemoInovarAlunos implements it with fixed values.
 */
using System;
using System.Collections.Generic;
using InovarMais.Core.Shared;
using MiniCentralMatriculas.Impressoes;

namespace MiniCentralMatriculas.Services
{
    public interface IInovarAlunosService
    {
        int GetAnoLetivo();
        int GetAgrupamento();
        /// <summary>
        /// Separate from GetAgrupamento; in DemoInovarAlunos the two return different numbers.
        /// </summary>
        int GetCodigoAgrupamento();
        List<Escola> GetEscolas();
        List<Escola> GetAllEscolas();
        List<Escola> GetAllEscolasPrivadas();
        List<ComplementoCandidatura> GetComplementoCandidatura(List<string> docIdent);
        DadosAluno GetStudentInfo(int processo);
        /// <summary>
        /// Sibling lookup by student key within a given school year.
        /// </summary>
        DadosIrmao GetBrotherInfo(int fkAluno, int anoLetivo);
        DadosIrmao GetBrotherInfoByProcesso(int processo, int anoLetivo, int codEscola);
        List<DadosIrmao> SearchBrothers(int anoLetivo, int codEscola, string nomeAluno, string nomeEE);
        
        //Envia um stream em pdf do relatório para o utilizador
        void SendRptColocacoesEscola(Colocacoes dt, DownloadContentType formato);
        /// <summary>
        /// Each report overload takes its report's own Dados type and the download format.
        /// </summary>
        void SendRptListaNominal(Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta.Dados dados, DownloadContentType formato);
        void SendRptListaEspera(Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados dados, DownloadContentType formato);
        void SendExcel(byte[] file, string fileName);


        //Bd helpers
        int FindStudent(int nif, string cc, string nome, DateTime nascimento);
        
        //Inovar Access
        bool CanEdit();
        bool CanView();
        bool CanViewRGPD();

        //LOG
        void LogInfo(string msg);
        void LogError(string msg);

        /// <summary>
        /// Records personal-data access for one student, with optional extra detail lines.
        /// </summary>
        void LogRGPD(int idAluno, string nome, string nID, List<string> listaDadosExtra);

        //RGPD
        string GetUserName();
    }
}
