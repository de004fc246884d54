/*
 * Turns a spreadsheet of enrolment applications, already loaded into a DataTable, into application
 * headers (CandidaturasCab), each with up to five school preference lines, and reconciles them
 * with what is already stored. LoadCandidaturas trims the table with CleanUp and walks each row.
 * It compares MD5 hashes of the row and of each preference against the caller's
 * idsMatriculaComHashes to sort applications into new, changed and unchanged. Rows whose state is
 * eliminated are deleted from the store as they are met, and preference lines at the group's own
 * schools can create missing network offers. BuildLog then writes a summary log from deep clones
 * of the sorted lists. The method returns the built headers plus the known portal numbers that
 * this run did not record as present in the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Data;
using MiniCentralMatriculas;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using InovarMais.Core.Extensions.Collections;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack;

class ImportadorXLSX
{

    /// <summary>
    /// Keeps only the columns whose names appear exactly in goodColumns and drops every other
    /// column; listed columns that are absent from the sheet are not added. The same DataTable
    /// instance is changed and returned, so the caller's excelDT loses those columns too.
    /// </summary>
    DataTable CleanUp(DataTable dt)
    {
        // Names must match character for character, including case, accents and the double space
        // in the 'P4  ' code, name and modality headers, because LoadCandidaturas reads those
        // columns with the same spelling. A header spelled differently in the sheet is removed
        // here, and the later read of it gets whatever Try yields for a missing column.
        string[] goodColumns = { "Ano Letivo", "PM Nº Processo", "PM Estado Atual da Matrícula", "PM Matrícula fora de prazo", "EE Tipo Relação com o aluno", "EE Nome Completo", "EE Endereço Residência", "EE Código Postal Residência", "EE Localidade Postal Residência", "EE Endereco Emprego", "EE Código Postal Emprego", "EE Localidade Postal Emprego", "A Nome Completo", "A Tipo Documento Identificação", "A Nº Documento de Identificação", "A Data Nascimento Aluno", "A Escalão Abono Família", "A Consulta eletrónica SS", "A Pais Menores Estudantes", "A Necessidades Específicas", "A PEI", "P1 Cod Escola", "P1 Nome Escola", "P1 Tem Irmãos na escola", "P1 Dados irmãos na escola", "P1 Morada Emprego", "P1 Modalidade de Ensino", "P1 Tipo Curso / Ciclo", "P1 Curso", "P1 Ano / Tipo", "P1 Regime Ensino", "P1 Nível Ensino", "P1 Disciplinas de Opção", "P1 Língua Estrangeira", "P1 Língua Estrangeira alternativa", "P2 Cod Escola", "P2 Nome Escola", "P2 Tem Irmãos na escola", "P2 Dados irmãos na escola", "P2 Morada Emprego", "P2 Modalidade de Ensino", "P2 Tipo Curso / Ciclo", "P2 Curso", "P2 Ano / Tipo", "P2 Regime Ensino", "P2 Nível Ensino", "P2 Disciplinas de Opção", "P2 Língua Estrangeira", "P2 Língua Estrangeira alternativa", "P3 Cod Escola", "P3 Nome Escola", "P3 Tem Irmãos na escola", "P3 Dados irmãos na escola", "P3 Morada Emprego", "P3 Modalidade de Ensino", "P3 Tipo Curso / Ciclo", "P3 Curso", "P3 Ano / Tipo", "P3 Regime Ensino", "P3 Nível Ensino", "P3 Disciplinas de Opção", "P3 Língua Estrangeira", "P3 Língua Estrangeira alternativa", "P4  Cod Escola", "P4  Nome Escola", "P4 Tem Irmãos na escola", "P4 Dados irmãos na escola", "P4 Morada Emprego", "P4  Modalidade de Ensino", "P4 Tipo Curso / Ciclo", "P4 Curso", "P4 Ano / Tipo", "P4 Regime Ensino", "P4 Nível Ensino", "P4 Disciplinas de Opção", "P4 Língua Estrangeira", "P4 Língua Estrangeira alternativa", "P5 Cod Escola", "P5 Nome Escola", "P5 Tem Irmãos na escola", "P5 Dados irmãos na escola", "P5 Morada Emprego", "P5 Modalidade de Ensino", "P5 Tipo Curso / Ciclo", "P5 Curso", "P5 Ano / Tipo", "P5 Regime Ensino", "P5 Nível Ensino", "P5 Disciplinas de Opção", "P5 Língua Estrangeira", "P5 Língua Estrangeira alternativa"};


        // Names are gathered first and removed afterwards because removing from dt.Columns while
        // the foreach enumerates it would throw an InvalidOperationException.
        List<string> columnsToRemove = new List<string>();
        foreach (DataColumn c in dt.Columns)
        {
            if (!goodColumns.Contains(c.ColumnName))
            {
                columnsToRemove.Add(c.ColumnName);
            }
        }

        columnsToRemove.ForEach(x => dt.Columns.Remove(x));
        return dt;
    }

    /// <summary>
    /// Result of LoadCandidaturas. Candidaturas holds one header per portal number that produced at
    /// least one preference line. lIdPortalCandidaturas holds the portal numbers from the caller's
    /// stored list that this run did not record as present in the file.
    /// </summary>
    internal class FeedbackImportacao
    {
        public List<CandidaturasCab> Candidaturas { get; set; }
        public List<string> lIdPortalCandidaturas { get; set; }
    }

    /// <summary>
    /// Takes the raw sheet, the stored portal numbers with their header and per-preference hashes,
    /// the school year anoL and the curricular year being imported. An idAnoCurricular of 1 or 5
    /// imports both of those years together, and any other value imports only that year. Side
    /// effects happen during the walk: deletions and family-allowance updates through
    /// CandidaturasStore, offers saved through OfertaDaRedeStore, and one log entry through
    /// BuildLog. No header is saved by this method; the returned headers are left to the caller.
    /// </summary>
    public FeedbackImportacao LoadCandidaturas(
        DataTable excelDT,
        List<CandidaturasStore.CandidaturaComHash> idsMatriculaComHashes,
        int anoL, int idAnoCurricular)
    {
        var dataTable = CleanUp(excelDT);

        var candidaturasXLSX =
            new Dictionary<string, CandidaturasCab>();

        // Maps the text of an 'Ano / Tipo' cell to the curricular year id used by the store and by
        // BuildLog's labels. Pre-school and the first year resolve to 1 and 5, the two ids that
        // the global mode checks.
        var MapaAnosCurriculares =
            new Dictionary<string, int>();
        // An empty 'Ano / Tipo' counts as pre-school (1), so a preference with no year text is
        // kept in the global pre-school/first-year import.
        MapaAnosCurriculares[""] = 1;

        MapaAnosCurriculares["Pré-Escolar"] = 1;
        MapaAnosCurriculares["1º Ano"] = 5;
        MapaAnosCurriculares["2º Ano"] = 6;
        MapaAnosCurriculares["3º Ano"] = 7;
        MapaAnosCurriculares["4º Ano"] = 8;
        MapaAnosCurriculares["5º Ano"] = 9;
        MapaAnosCurriculares["6º Ano"] = 10;
        MapaAnosCurriculares["7º Ano"] = 11;
        MapaAnosCurriculares["8º Ano"] = 12;
        MapaAnosCurriculares["9º Ano"] = 13;
        MapaAnosCurriculares["10º Ano"] = 14;
        MapaAnosCurriculares["11º Ano"] = 15;
        MapaAnosCurriculares["12º Ano"] = 16;
        // Bare '10', '11' and '12' serve vocational courses, whose years are rewritten to these
        // strings. '10' resolves to 14, the same id as '10º Ano'.
        MapaAnosCurriculares["10"] = 14;
        MapaAnosCurriculares["11"] = 15;
        MapaAnosCurriculares["12"] = 16;

        // Portal numbers seen in this file, either because a stored record exists for them or
        // because the row produced preference lines. The list may hold duplicates, which the final
        // Except ignores.
        var candidaturasNoFicheiro = new List<string>();

        //##################################################################
        var escolasDoAno = MiniCentral.cnnService.GetAllEscolas();
        // Public and private schools are merged into one list so a preference can be matched by
        // code or name against either kind.
        escolasDoAno.AddRange(MiniCentral.cnnService.GetAllEscolasPrivadas());
        //##################################################################

        //atualizações
        var todasParaAtualizar = new List<CandidaturasCab>();
        // todasParaAtualizar takes changed applications that had a stored record. novas takes
        // brand-new headers plus clones holding only the new lines of changed ones. inalteradas
        // takes stored headers whose row and preferences hash exactly as before. All three feed
        // only BuildLog.
        var novas = new List<CandidaturasCab>();
        var inalteradas = new List<CandidaturasCab>();

        // Each row is one application. Rows that share a portal number are merged into one header
        // through candidaturasXLSX further down.
        foreach (DataRow linha in dataTable.Rows)
        {
            var IdPortal = linha.Try("PM Nº Processo");
            // A row without a process number cannot be matched or stored, so it is skipped with no
            // other effect.
            if (string.IsNullOrEmpty(IdPortal))
            {
                continue;
            }

            // The state is compared after lower-casing and trimming, so ' Eliminado ' also
            // matches. The stored record is deleted at once and the row is not added to
            // candidaturasNoFicheiro. If that portal number was in idsMatriculaComHashes, it
            // therefore also comes back in lIdPortalCandidaturas.
            if (linha.Try("PM Estado Atual da Matrícula")
                    .ToLower()
                    .Trim()
                == "eliminado")
            {
                CandidaturasStore.DeleteByIdPortal(IdPortal);
                continue;
            }

            string PMMatriculaForaPrazo = linha.Try("PM Matrícula fora de prazo");
            string ETipoRelacaoComAluno = linha.Try("EE Tipo Relação com o aluno");
            string ENomeComleto = linha.Try("EE Nome Completo");
            string EEnderecoResidencia = linha.Try("EE Endereço Residência");
            string ECPResidencia = linha.Try("EE Código Postal Residência");
            string ELocalidadePResidencia = linha.Try("EE Localidade Postal Residência");
            string EEnderecoEmprego = linha.Try("EE Endereco Emprego");
            string ECPEmprego = linha.Try("EE Código Postal Emprego");
            string ELocalidadePEmprego = linha.Try("EE Localidade Postal Emprego");
            string ANomeCompleto = linha.Try("A Nome Completo");
            string ATipoDocId = linha.Try("A Tipo Documento Identificação");
            string ANDocId = linha.Try("A Nº Documento de Identificação");
            string ADataNascimento = linha.Try("A Data Nascimento Aluno");
            string AEscalaoAbonoFamilia = linha.Try("A Escalão Abono Família");
            string AConsultaElectronicaSS = linha.Try("A Consulta eletrónica SS");
            // When the allowance bracket is empty, the 'A Consulta eletrónica SS' value stands in
            // for it. This happens before camposLinha is built, so the substitute value is part of
            // the row hash and of the bracket parsing below.
            if (string.IsNullOrEmpty(AEscalaoAbonoFamilia))
            {
                AEscalaoAbonoFamilia = AConsultaElectronicaSS;
            }
            string APaisMenores = linha.Try("A Pais Menores Estudantes");
            string ANecessidadesEspecificas = linha.Try("A Necessidades Específicas");
            string APEI = linha.Try("A PEI");

            // These fields, in this fixed order, define the row hash. Reordering, adding or
            // removing an entry changes every hash and makes every stored application look changed
            // on the next import. The document type, the school year column and the enrolment
            // state are not included, so a change to only those leaves the hash as it was.
            string[] camposLinha = new string[]{IdPortal
                    , PMMatriculaForaPrazo
                    , ETipoRelacaoComAluno
                    , ENomeComleto
                    , EEnderecoResidencia
                    , ECPResidencia
                    , ELocalidadePResidencia
                    , EEnderecoEmprego
                    , ECPEmprego
                    , ELocalidadePEmprego
                    , ANomeCompleto
                    , ANDocId
                    , ADataNascimento
                    , AEscalaoAbonoFamilia
                    , APaisMenores
                    , ANecessidadesEspecificas
                    , APEI};

            string nivelEnsino = "";

            var P1CodEscola = 0;
            var P1NomeEscola = linha.Try("P1 Nome Escola");
            var P1TemIrmaos = linha.Try("P1 Tem Irmãos na escola");
            var P1InfoIrmaos = linha.Try("P1 Dados irmãos na escola");
            var P1ModalidadeDeEnsino = linha.Try("P1 Modalidade de Ensino");
            var P1TipoCurso = linha.Try("P1 Tipo Curso / Ciclo");
            var P1Curso = linha.Try("P1 Curso");
            var P1AnoTipo = linha.Try("P1 Ano / Tipo");
            var P1RegimeEnsino = linha.Try("P1 Regime Ensino");
            // The option subject and the two foreign-language columns are merged into one text:
            // empty entries are dropped and the rest joined with ', '. For example, 'Francês', ''
            // and 'Alemão' give 'Francês, Alemão', and three empty cells give ''. P2 to P5 repeat
            // the same steps.
            var P1DisciplinasOpcao = new List<string>() {
                    linha.Try("P1 Disciplinas de Opção")
                    , linha.Try("P1 Língua Estrangeira")
                    , linha.Try("P1 Língua Estrangeira alternativa")};
            P1DisciplinasOpcao.RemoveAll(x => string.IsNullOrEmpty(x));
            var dOpcoesP1 = string.Join(", ", P1DisciplinasOpcao);

            var P2CodEscola = 0;
            var P2NomeEscola = linha.Try("P2 Nome Escola");
            var P2TemIrmaos = linha.Try("P2 Tem Irmãos na escola");
            var P2InfoIrmaos = linha.Try("P2 Dados irmãos na escola");
            var P2ModalidadeDeEnsino = linha.Try("P2 Modalidade de Ensino");
            var P2TipoCurso = linha.Try("P2 Tipo Curso / Ciclo");
            var P2Curso = linha.Try("P2 Curso");
            var P2AnoTipo = linha.Try("P2 Ano / Tipo");
            var P2RegimeEnsino = linha.Try("P2 Regime Ensino");
            var P2DisciplinasOpcao = new List<string>() {
                    linha.Try("P2 Disciplinas de Opção")
                    , linha.Try("P2 Língua Estrangeira")
                    , linha.Try("P2 Língua Estrangeira alternativa")};
            P2DisciplinasOpcao.RemoveAll(x => string.IsNullOrEmpty(x));
            var dOpcoesP2 = string.Join(", ", P2DisciplinasOpcao);

            var P3CodEscola = 0;
            var P3NomeEscola = linha.Try("P3 Nome Escola");
            var P3TemIrmaos = linha.Try("P3 Tem Irmãos na escola");
            var P3InfoIrmaos = linha.Try("P3 Dados irmãos na escola");
            var P3ModalidadeDeEnsino = linha.Try("P3 Modalidade de Ensino");
            var P3TipoCurso = linha.Try("P3 Tipo Curso / Ciclo");
            var P3Curso = linha.Try("P3 Curso");
            var P3AnoTipo = linha.Try("P3 Ano / Tipo");
            var P3RegimeEnsino = linha.Try("P3 Regime Ensino");
            var P3DisciplinasOpcao = new List<string>() {
                    linha.Try("P3 Disciplinas de Opção")
                    , linha.Try("P3 Língua Estrangeira")
                    , linha.Try("P3 Língua Estrangeira alternativa")};
            P3DisciplinasOpcao.RemoveAll(x => string.IsNullOrEmpty(x));
            var dOpcoesP3 = string.Join(", ", P3DisciplinasOpcao);

            var P4CodEscola = 0;
            // The P4 school name and modality headers carry two spaces after 'P4', matching
            // goodColumns; the other P4 columns use one.
            var P4NomeEscola = linha.Try("P4  Nome Escola");
            var P4TemIrmaos = linha.Try("P4 Tem Irmãos na escola");
            var P4InfoIrmaos = linha.Try("P4 Dados irmãos na escola");
            var P4ModalidadeDeEnsino = linha.Try("P4  Modalidade de Ensino");
            var P4TipoCurso = linha.Try("P4 Tipo Curso / Ciclo");
            var P4Curso = linha.Try("P4 Curso");
            var P4AnoTipo = linha.Try("P4 Ano / Tipo");
            var P4RegimeEnsino = linha.Try("P4 Regime Ensino");
            var P4DisciplinasOpcao = new List<string>() {
                    linha.Try("P4 Disciplinas de Opção")
                    , linha.Try("P4 Língua Estrangeira")
                    , linha.Try("P4 Língua Estrangeira alternativa")};
            P4DisciplinasOpcao.RemoveAll(x => string.IsNullOrEmpty(x));
            var dOpcoesP4 = string.Join(", ", P4DisciplinasOpcao);

            var P5CodEscola = 0;
            var P5NomeEscola = linha.Try("P5 Nome Escola");
            var P5TemIrmaos = linha.Try("P5 Tem Irmãos na escola");
            var P5InfoIrmaos = linha.Try("P5 Dados irmãos na escola");
            var P5ModalidadeDeEnsino = linha.Try("P5 Modalidade de Ensino");
            var P5TipoCurso = linha.Try("P5 Tipo Curso / Ciclo");
            var P5Curso = linha.Try("P5 Curso");
            var P5AnoTipo = linha.Try("P5 Ano / Tipo");
            var P5RegimeEnsino = linha.Try("P5 Regime Ensino");
            var P5DisciplinasOpcao = new List<string>() {
                    linha.Try("P5 Disciplinas de Opção")
                    , linha.Try("P5 Língua Estrangeira")
                    , linha.Try("P5 Língua Estrangeira alternativa")};
            P5DisciplinasOpcao.RemoveAll(x => string.IsNullOrEmpty(x));
            var dOpcoesP5 = string.Join(", ", P5DisciplinasOpcao);

            // The codes are read in order from P1 to P5. If one read throws, the exception is
            // swallowed, and that code and every code after it keep their starting value 0. A
            // throw on P3, for example, leaves P1 and P2 read and P3 to P5 at 0, so those
            // preferences are matched by school name instead.
            try
            {
                //desde que o cod escola venha vazio, dá erro
                P1CodEscola = linha.Try("P1 Cod Escola", 0);
                P2CodEscola = linha.Try("P2 Cod Escola", 0);
                P3CodEscola = linha.Try("P3 Cod Escola", 0);
                P4CodEscola = linha.Try("P4  Cod Escola", 0);
                P5CodEscola = linha.Try("P5 Cod Escola", 0);
            }
            catch (Exception)
            {

            }

            var escolasImportadas = new List<Escola>();

            // A preference exists only when its school name is filled in. Ordem keeps the column
            // position, so a row with only P1 and P3 names yields orders 1 and 3 and no 2; hashes,
            // stored lines and OrdemPreferencia all key on this number.
            if (!string.IsNullOrEmpty(P1NomeEscola))
            {
                Escola esc = new Escola();
                esc.Ordem = 1;
                esc.CodigoEscolaGEPE = P1CodEscola;
                esc.NomeEscola = P1NomeEscola;
                // Only the exact text 'Sim' counts as having siblings; 'sim' or 'Sim ' gives
                // false.
                esc.TemIrmaos = P1TemIrmaos == "Sim";
                esc.InfoIrmao = P1InfoIrmaos;
                esc.ModalidadeEnsino = P1ModalidadeDeEnsino;
                esc.TipoCurso = P1TipoCurso;
                esc.Curso = P1Curso;
                esc.AnoTipoGrau = P1AnoTipo;
                esc.RegimeEnsino = P1RegimeEnsino;
                esc.DisciplinasOpcao = dOpcoesP1;
                esc.NivelEnsino = nivelEnsino;

                // Vocational courses give their year as '1' to '3'. Rewriting it to '10' to '12'
                // lets MapaAnosCurriculares resolve it to 14 to 16. This runs before hashing, so
                // the hash sees the rewritten value. Each preference block repeats this step.
                if(esc.ModalidadeEnsino == "Cursos Profissionais")
                {
                    if (esc.AnoTipoGrau == "1")
                        esc.AnoTipoGrau = "10";
                    if (esc.AnoTipoGrau == "2")
                        esc.AnoTipoGrau = "11";
                    if (esc.AnoTipoGrau == "3")
                        esc.AnoTipoGrau = "12";
                }

                escolasImportadas.Add(esc);
            }
            if (!string.IsNullOrEmpty(P2NomeEscola))
            {
                Escola esc = new Escola();
                esc.Ordem = 2;
                esc.CodigoEscolaGEPE = P2CodEscola;
                esc.NomeEscola = P2NomeEscola;
                esc.TemIrmaos = P2TemIrmaos == "Sim";
                esc.InfoIrmao = P2InfoIrmaos;
                esc.ModalidadeEnsino = P2ModalidadeDeEnsino;
                esc.TipoCurso = P2TipoCurso;
                esc.Curso = P2Curso;
                esc.AnoTipoGrau = P2AnoTipo;
                esc.RegimeEnsino = P2RegimeEnsino;
                esc.DisciplinasOpcao = dOpcoesP2;
                esc.NivelEnsino = nivelEnsino;

                if (esc.ModalidadeEnsino == "Cursos Profissionais")
                {
                    if (esc.AnoTipoGrau == "1")
                        esc.AnoTipoGrau = "10";
                    if (esc.AnoTipoGrau == "2")
                        esc.AnoTipoGrau = "11";
                    if (esc.AnoTipoGrau == "3")
                        esc.AnoTipoGrau = "12";
                }

                escolasImportadas.Add(esc);
            }
            if (!string.IsNullOrEmpty(P3NomeEscola))
            {
                Escola esc = new Escola();
                esc.Ordem = 3;
                esc.CodigoEscolaGEPE = P3CodEscola;
                esc.NomeEscola = P3NomeEscola;
                esc.TemIrmaos = P3TemIrmaos == "Sim";
                esc.InfoIrmao = P3InfoIrmaos;
                esc.ModalidadeEnsino = P3ModalidadeDeEnsino;
                esc.TipoCurso = P3TipoCurso;
                esc.Curso = P3Curso;
                esc.AnoTipoGrau = P3AnoTipo;
                esc.RegimeEnsino = P3RegimeEnsino;
                esc.DisciplinasOpcao = dOpcoesP3;
                esc.NivelEnsino = nivelEnsino;

                if (esc.ModalidadeEnsino == "Cursos Profissionais")
                {
                    if (esc.AnoTipoGrau == "1")
                        esc.AnoTipoGrau = "10";
                    if (esc.AnoTipoGrau == "2")
                        esc.AnoTipoGrau = "11";
                    if (esc.AnoTipoGrau == "3")
                        esc.AnoTipoGrau = "12";
                }

                escolasImportadas.Add(esc);
            }
            if (!string.IsNullOrEmpty(P4NomeEscola))
            {
                Escola esc = new Escola();
                esc.Ordem = 4;
                esc.CodigoEscolaGEPE = P4CodEscola;
                esc.NomeEscola = P4NomeEscola;
                esc.TemIrmaos = P4TemIrmaos == "Sim";
                esc.InfoIrmao = P4InfoIrmaos;
                esc.ModalidadeEnsino = P4ModalidadeDeEnsino;
                esc.TipoCurso = P4TipoCurso;
                esc.Curso = P4Curso;
                esc.AnoTipoGrau = P4AnoTipo;
                esc.RegimeEnsino = P4RegimeEnsino;
                esc.DisciplinasOpcao = dOpcoesP4;
                esc.NivelEnsino = nivelEnsino;

                if (esc.ModalidadeEnsino == "Cursos Profissionais")
                {
                    if (esc.AnoTipoGrau == "1")
                        esc.AnoTipoGrau = "10";
                    if (esc.AnoTipoGrau == "2")
                        esc.AnoTipoGrau = "11";
                    if (esc.AnoTipoGrau == "3")
                        esc.AnoTipoGrau = "12";
                }

                escolasImportadas.Add(esc);
            }
            if (!string.IsNullOrEmpty(P5NomeEscola))
            {
                Escola esc = new Escola();
                esc.Ordem = 5;
                esc.CodigoEscolaGEPE = P5CodEscola;
                esc.NomeEscola = P5NomeEscola;
                esc.TemIrmaos = P5TemIrmaos == "Sim";
                esc.InfoIrmao = P5InfoIrmaos;
                esc.ModalidadeEnsino = P5ModalidadeDeEnsino;
                esc.TipoCurso = P5TipoCurso;
                esc.Curso = P5Curso;
                esc.AnoTipoGrau = P5AnoTipo;
                esc.RegimeEnsino = P5RegimeEnsino;
                esc.DisciplinasOpcao = dOpcoesP5;
                esc.NivelEnsino = nivelEnsino;

                if (esc.ModalidadeEnsino == "Cursos Profissionais")
                {
                    if (esc.AnoTipoGrau == "1")
                        esc.AnoTipoGrau = "10";
                    if (esc.AnoTipoGrau == "2")
                        esc.AnoTipoGrau = "11";
                    if (esc.AnoTipoGrau == "3")
                        esc.AnoTipoGrau = "12";
                }

                escolasImportadas.Add(esc);
            }

            //Hora de escolher que linhas é que já estão no sistema
            if (escolasImportadas.Any())
            {
                // Rows with no named school produce nothing: no hash, no entry in
                // candidaturasNoFicheiro and no header. The header hash is the MD5 of the CSV text
                // of camposLinha, encoded with Encoding.Default. New hashes stay comparable with
                // stored ones only while that text form and that encoding stay the same.
                var linhaCsv = camposLinha.ToCsv();
                var HashDaLinhaOriginal = "";
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    // MD5 yields 16 bytes, exactly what the Guid constructor takes, so the hash is
                    // kept as the Guid's string form and its byte order follows Guid formatting.
                    HashDaLinhaOriginal = new Guid(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(linhaCsv))).ToString();
                }

                // Per-preference hashes keyed by Ordem. They are compared with the stored
                // HashLinhas, which must use the same keys.
                Dictionary<int, string> hashEscolas = new Dictionary<int, string>();
                //CalculoHash
                foreach (var e in escolasImportadas)
                {
                    //caso seja Pré ou 1ºano, o Codigo da Escola na gepe não é importante
                    if (idAnoCurricular.IsIn(new int[] { 1, 5 }))
                    {
                        // A clone is zeroed so that, in the pre-school/first-year import, the hash
                        // ignores the school code, while e keeps its code for the school lookup
                        // below. Every preference hash starts with the header hash, so a change to
                        // any row field changes every preference hash of that row.
                        var escolaSemCodigoGEPE = e.DeepClone();
                        escolaSemCodigoGEPE.CodigoEscolaGEPE = 0;
                        using (var md5 = System.Security.Cryptography.MD5.Create())
                        {
                            hashEscolas[e.Ordem] = new Guid(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(HashDaLinhaOriginal + escolaSemCodigoGEPE.ToJson()))).ToString();
                        }
                    }
                    else
                    {
                        using (var md5 = System.Security.Cryptography.MD5.Create())
                        {
                            hashEscolas[e.Ordem] = new Guid(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(HashDaLinhaOriginal + e.ToJson()))).ToString();
                        }
                    }
                }



                // The stored record for this portal number, or null for an application never
                // imported before. If the caller's list repeats a portal number, the first entry
                // is used.
                var candidaturaJaComHash =
                    idsMatriculaComHashes.FirstOrDefault(
                        x =>
                            x.IdMatriculaDoPortal == IdPortal);

                //Se a candidatura não teve alterações alterar apenas o Escalão Abono Família caso esteja preenchido
                if (candidaturaJaComHash != null
                    && candidaturaJaComHash.Hash == HashDaLinhaOriginal
                    && !string.IsNullOrEmpty(AEscalaoAbonoFamilia))
                {
                    // This runs before the unchanged check, so even an application about to be
                    // skipped as unchanged gets its allowance bracket rewritten. The bracket is 1
                    // when the cell contains 'A' and 2 when it contains 'B'; 'B' is tested last,
                    // so text holding both gives 2. Text with neither leaves the store untouched.
                    int escalao = 0;

                    if (AEscalaoAbonoFamilia.Contains("A"))
                    {
                        escalao = 1;
                    }
                    if (AEscalaoAbonoFamilia.Contains("B"))
                    {
                        escalao = 2;
                    }
                    if (escalao > 0)
                    {
                        CandidaturasStore.AtualizaEscalaoAbonoFamilia(IdPortal, escalao);
                    }
                }

                //se a candidatura tiver tido alterações problemáticas, enviar feedback
                bool candidaturaAlterada = false;
                //verificar se existe já esta a matricula de candidatura
                if (candidaturaJaComHash != null)
                {
                    // Added before the equality test so that unchanged applications also count as
                    // present in the file and are not returned as missing.
                    candidaturasNoFicheiro.Add(IdPortal);
                    //chekar se a candidatura é igual
                    if (candidaturaJaComHash.Hash == HashDaLinhaOriginal
                        && candidaturaJaComHash.HashLinhas.Count == hashEscolas.Count
                        && candidaturaJaComHash.HashLinhas.All(x => x.Value == hashEscolas.Try(x.Key, "")))
                    {
                        //se sim, guardar para depois ser usada no Feedback de candidaturas não alteradas
                        inalteradas.Add(CandidaturasStore.GetCandidatura(candidaturaJaComHash.IdCandidatura));
                        // Skipping here means an unchanged application gets no header in
                        // candidaturasXLSX, so it is not in the returned Candidaturas list.
                        continue;
                    }

                    // Preferences whose hash matches are dropped so only new or changed ones are
                    // processed; a stored order absent from hashEscolas counts as not matching.
                    foreach (var keyPair in candidaturaJaComHash.HashLinhas)
                    {
                        //se a linha esta igual, removê-la da lista de candidaturas para editar
                        if (keyPair.Value == hashEscolas.Try(keyPair.Key, ""))
                        {
                            escolasImportadas.RemoveAll(x => x.Ordem == keyPair.Key);
                        }
                    }

                    // Set whenever a stored record exists and the row is not fully unchanged. Each
                    // preference hash includes the header hash, so when any header field changes,
                    // no preference is removed above and all of them go on to be rebuilt.
                    candidaturaAlterada = true;
                }

                // The new header carries the current row hash and, when a stored record exists,
                // its Id. Without a stored record the Id stays 0, which later sends the header to
                // novas.
                var Cabecalho = new CandidaturasCab();
                Cabecalho.CandidaturaHash = HashDaLinhaOriginal;
                Cabecalho.CandidaturaTardia = PMMatriculaForaPrazo == "Sim";
                if (candidaturaJaComHash != null)
                    Cabecalho.Id = candidaturaJaComHash.IdCandidatura;
                // A second row with the same portal number continues the header built from an
                // earlier row. The new object above is then discarded together with its hash and
                // Id, the fields below overwrite the earlier values, and lines are merged by
                // preference order.
                if (candidaturasXLSX.ContainsKey(IdPortal))
                {
                    Cabecalho = candidaturasXLSX[IdPortal];
                }

                Cabecalho.NomeAluno = ANomeCompleto;

                // Both sides go through ToUpper and StripAccents, so case does not affect the
                // match. The chosen prefix goes before the number: 'cartão de cidadão' with
                // '12345678' gives 'CC 12345678'.
                var ATipoDocIdSemAcentos = ATipoDocId.ToUpper().StripAccents();

                if (ATipoDocIdSemAcentos == "Cartão de Cidadão".ToUpper().StripAccents())
                {
                    Cabecalho.NumeroDeIdentificacao = "CC " + ANDocId;
                }
                else if (ATipoDocIdSemAcentos == "Bilhete de Identidade".ToUpper().StripAccents())
                {
                    Cabecalho.NumeroDeIdentificacao = "BI " + ANDocId;
                }
                else if (ATipoDocIdSemAcentos == "Passaporte".ToUpper().StripAccents())
                {
                    Cabecalho.NumeroDeIdentificacao = "PA " + ANDocId;
                }
                else if (ATipoDocIdSemAcentos == "Autorização de Residência".ToUpper().StripAccents())
                {
                    Cabecalho.NumeroDeIdentificacao = "AR " + ANDocId;
                }
                else if (ATipoDocIdSemAcentos == "Documento de Identificação Cívil".ToUpper().StripAccents())
                {
                    Cabecalho.NumeroDeIdentificacao = "DIC " + ANDocId;
                }
                else
                {
                    // Any other type, including an empty one, gets the prefix 'O '.
                    Cabecalho.NumeroDeIdentificacao = "O " + ANDocId;
                }

                // Parsed in the current culture; an empty or unparsable birth date leaves the
                // default date rather than aborting the whole import.
                DateTime.TryParse(ADataNascimento, out DateTime dataNascimento);
                Cabecalho.DataNascimento = dataNascimento;
                // Special needs are declared when either the special-needs cell or the PEI cell
                // reads exactly 'Sim'.
                Cabecalho.NEEDeclarado = (ANecessidadesEspecificas == "Sim"
                                          || APEI == "Sim");

                Cabecalho.NomeEncEduc = ENomeComleto;
                Cabecalho.MoradaResidenciaEncEduc = EEnderecoResidencia;
                Cabecalho.CodigoPostalResidenciaEncEduc = ECPResidencia;
                Cabecalho.LocalidadeResidenciaEncEduc = ELocalidadePResidencia;
                Cabecalho.MoradaTrabalhoEncEduc = EEnderecoEmprego;
                Cabecalho.CodigoPostalTrabalhoEncEduc = ECPEmprego;
                Cabecalho.LocalidadeTrabalhoEncEduc = ELocalidadePEmprego;

                // Applies only to guardians whose relation is neither exactly 'Pai' nor 'Mãe'.
                // Both addresses are trimmed and stripped of all spaces before comparing, and a
                // null student address counts as empty. The flag is set when the value
                // LevenshteinDistance returns is below 0.75.
                if (!ETipoRelacaoComAluno.IsIn(new[] { "Pai", "Mãe" }))
                {
                    string MoradaEncEducNorm = Cabecalho.MoradaResidenciaEncEduc.Trim().Replace(" ", "");
                    string MoradaAlunoNorm = Cabecalho.MoradaAluno == null ? "" : Cabecalho.MoradaAluno.Trim().Replace(" ", "");
                    Cabecalho.EncarregadoDelegadoNaoResidente = InovarMais.Core.TextSimilarity.LevenshteinDistance(MoradaEncEducNorm, MoradaAlunoNorm) < 0.75;
                }

                // The checks run in sequence and the last match wins, so '2' gives 2 and 'A' gives
                // 1. Text holding both '3' and 'B' gives 2, because 'B' is tested after the
                // digits. With no match the property keeps its previous value, which for a reused
                // header is whatever an earlier row set.
                if (AEscalaoAbonoFamilia.Contains("1"))
                    Cabecalho.EscalaoAbonoFamilia = 1;
                if (AEscalaoAbonoFamilia.Contains("2"))
                    Cabecalho.EscalaoAbonoFamilia = 2;
                if (AEscalaoAbonoFamilia.Contains("3"))
                    Cabecalho.EscalaoAbonoFamilia = 3;
                if (AEscalaoAbonoFamilia.Contains("4"))
                    Cabecalho.EscalaoAbonoFamilia = 4;
                if (AEscalaoAbonoFamilia.Contains("5"))
                    Cabecalho.EscalaoAbonoFamilia = 5;
                if (AEscalaoAbonoFamilia.Contains("6"))
                    Cabecalho.EscalaoAbonoFamilia = 6;
                if (AEscalaoAbonoFamilia.Contains("A"))
                    Cabecalho.EscalaoAbonoFamilia = 1;
                if (AEscalaoAbonoFamilia.Contains("B"))
                    Cabecalho.EscalaoAbonoFamilia = 2;
                if (AEscalaoAbonoFamilia.Contains("C"))
                    Cabecalho.EscalaoAbonoFamilia = 3;

                // This only ever sets true. Any other value leaves the property as it was, which
                // matters for a header reused from an earlier row.
                if (APaisMenores == "Sim")
                    Cabecalho.PaisEstudantesMenores = true;

                Cabecalho.AnoLetivo = anoL;
                Cabecalho.IdMatriculaDoPortal = IdPortal;

                // For applications with a stored record, only new or changed preferences remain in
                // escolasImportadas at this point, because unchanged ones were removed above.
                foreach (var Esc in escolasImportadas)
                {
                    //verifica se já existe uma preferencia desta escola para o pedido de inscrição
                    var PreferenciaDaGepe =
                        Cabecalho.LinhasCandidatura.FirstOrDefault(
                            e =>
                                e.OrdemPreferencia == Esc.Ordem); //pode ser null

                    //na dúvida se é novo
                    bool novo = false;
                    // A reused header may already hold a line for this order. That line is updated
                    // in place instead of a second one being added.
                    if (PreferenciaDaGepe == null)
                    {

                        PreferenciaDaGepe = new Candidatura();
                        novo = true;
                    }
                    else
                    {
                        novo = false;
                    }

                    // Flags are set only when the stored record knows this order. A stored order
                    // found in ComSeriado marks the line as losing its ranking, and a hash that
                    // differs from the stored one marks it for update. A line whose order is new
                    // to the record gets neither flag, and that is how novas later tells new lines
                    // from updated ones.
                    if (candidaturaJaComHash != null
                        && candidaturaJaComHash.HashLinhas.ContainsKey(Esc.Ordem))
                    {
                        //caso tenha perdido a escolha PreferenciaDaGepe.PerdeSeriacao
                        if (candidaturaJaComHash.ComSeriado.ContainsKey(Esc.Ordem))
                        {
                            PreferenciaDaGepe.PerdeSeriacao = true;
                        }
                        //caso esta atualizado PreferenciaDaGepe.Hash
                        if (candidaturaJaComHash.HashLinhas[Esc.Ordem] != hashEscolas[Esc.Ordem])
                        {
                            PreferenciaDaGepe.ParaAtualizar = true;
                        }
                    }


                    //encontrar a escola na lista de escolas
                    //####################################################################
                    var escola = escolasDoAno.Find(x => x.CodEscola == Esc.CodigoEscolaGEPE);
                    // The school is looked up by CodigoEscolaGEPE first, then by name compared
                    // lower-cased and passed through StripAccents. If both fail, a placeholder
                    // with code 99999 and the file's school name is used. A code of 0 from an
                    // unread cell matches only if a listed school has code 0.
                    if (escola == null)
                    {
                        escola = escolasDoAno.Find(x => x.NomeEscola.ToLower().StripAccents() == Esc.NomeEscola.ToLower().StripAccents());
                        if (escola == null)
                            escola = new MiniCentralMatriculas.Services.Escola() { CodEscola = 99999, NomeEscola = Esc.NomeEscola };
                    }
                    //####################################################################

                    PreferenciaDaGepe.Hash = hashEscolas[Esc.Ordem];
                    PreferenciaDaGepe.TemIrmaosNaEscola = Esc.TemIrmaos;
                    PreferenciaDaGepe.NomeEscola = escola.NomeEscola;
                    PreferenciaDaGepe.CodigoEscola = escola.CodEscola;
                    PreferenciaDaGepe.OrdemPreferencia = Esc.Ordem;
                    // The whole joined option text is stored as a single list entry with the 'LE I
                    // - ', 'LE II - ' and 'LE III - ' prefixes removed. For example, 'LE I -
                    // Inglês, LE II - Francês' becomes 'Inglês, Francês'.
                    PreferenciaDaGepe.DisciplinasDesejadas =
                        (new List<string>()
                        {
                            Esc.DisciplinasOpcao.Replace("LE I - ", "")
                                .Replace("LE II - ", "")
                                .Replace("LE III - ", "")
                        });
                    // Unknown year labels map to 0, and an empty label maps to 1 (pre-school).
                    // Vocational years 1..3 were rewritten to 10..12 above, and "10".."12" map to
                    // 14..16 here.
                    PreferenciaDaGepe.AnoCurricular = MapaAnosCurriculares.Try(Esc.AnoTipoGrau, 0);
                    // Lines outside the requested year are skipped before they are added, so a new
                    // one never reaches the header. A header whose line list stays empty is not
                    // kept below.
                    if (idAnoCurricular.IsIn(new int[] { 1, 5 })) //1 é Pré Escolar || 5 é 1º ano Do Básico
                    {
                        // se a candidatura for  " global " só avalia candidaturas que são do ano curricular 1 ou 5
                        if (!PreferenciaDaGepe.AnoCurricular.IsIn(new int[] { 1, 5 })) continue;
                    }
                    else
                    {
                        if (PreferenciaDaGepe.AnoCurricular != idAnoCurricular) continue;
                    }


                    // Years below 14 (pre-school and basic education) take the first course that
                    // CursosPorAno lists for that year, which requires that list to be non-empty.
                    // Years 14 to 16 resolve the course by name through GetCurso.
                    if (PreferenciaDaGepe.AnoCurricular < 14)
                    {
                        var curso = MiniCentralMatriculas.Services.Listas.CursosPorAno(PreferenciaDaGepe.AnoCurricular)[0];
                        PreferenciaDaGepe.CodigoCurso = curso.Item1;
                        PreferenciaDaGepe.NomeCurso = curso.Item2;
                    }
                    else
                    {
                        // The course name is preferred, and the course type is used only when the
                        // name is empty. An unresolved name leaves code 0, the file's text as the
                        // name and CursoProfissional false.
                        var cnome = string.IsNullOrEmpty(Esc.Curso) ? Esc.TipoCurso : Esc.Curso;
                        var curso = GetCurso(cnome);
                        PreferenciaDaGepe.NomeCurso = curso.Item2;

                        PreferenciaDaGepe.CodigoCurso = curso.Item1;
                        PreferenciaDaGepe.CursoProfissional = curso.Item3;
                    }


                    // A preference marked Colocado is stored as forced, with the justification
                    // constant taken from Candidatura.
                    if (Esc.Colocado)
                    {
                        PreferenciaDaGepe.Forcado = true;
                        PreferenciaDaGepe.JustificacaoForcado = Candidatura.ForcadosDoFicheiro;
                    }

                    // Only lines created in this pass are appended; existing ones were already
                    // changed in place.
                    if (novo)
                        Cabecalho.LinhasCandidatura.Add(PreferenciaDaGepe);
                }

                // candidaturasNoFicheiro collects portal numbers that did produce lines, besides
                // those already stored; it is later used to work out which known candidaturas were
                // absent from the file.
                if (Cabecalho.LinhasCandidatura.Any())
                {
                    candidaturasNoFicheiro.Add(IdPortal);

                    // An Id of 0 means no stored record supplied one, so the header counts as new.
                    if (Cabecalho.Id == 0)
                    {
                        novas.Add(Cabecalho);
                    }
                    // A changed application goes to todasParaAtualizar whole, even when none of
                    // its lines is flagged ParaAtualizar.
                    if (candidaturaAlterada)
                    {
                        //se Existe algo para atualizar, guardar os anteriores
                        todasParaAtualizar.Add(Cabecalho);
                        // Unchanged lines were dropped above, so the lines of a changed candidatura
                        // that are not updates are new orders, cloned out for the added summary.
                        if (Cabecalho.LinhasCandidatura.Any(x => !x.ParaAtualizar))
                        {
                            // The removal happens on the copy. Without the DeepClone, the header
                            // returned to the caller would lose its updated lines.
                            var cabecalhoLinhasNovas = Cabecalho.DeepClone();
                            cabecalhoLinhasNovas.LinhasCandidatura.RemoveAll(x => x.ParaAtualizar);
                            novas.Add(cabecalhoLinhasNovas);
                        }
                    }



                    // Stored under the portal number, so a later row with the same number
                    // continues this header. Only headers with at least one line reach this point.
                    candidaturasXLSX[IdPortal] = Cabecalho;
                }
            }
        }

        // BuildLog removes lines from the lists it receives, so deep clones are passed to keep the
        // returned headers and these lists intact.
        BuildLog(novas.DeepClone(), todasParaAtualizar.DeepClone(), idAnoCurricular, anoL, inalteradas.DeepClone());

        // Distinct pairs of school code and name across all built lines. A school that was not
        // found appears here as the placeholder code under the name given in the file.
        var escolas = candidaturasXLSX.Values.SelectMany(l => l.LinhasCandidatura)
                                        .Select(l => new { l.CodigoEscola, l.NomeEscola })
                                        .Distinct();

        var ofertasDaRede = OfertaDaRedeStore.GetAllByYear(anoL);

        var anosCurriculares = Listas.AnosCurricularesV2();

        // Offers are created only for schools returned by GetEscolas; other schools among the
        // lines are skipped.
        var escolasDoAgrupamento = MiniCentral.cnnService.GetEscolas().Select(x => x.CodEscola);

        foreach (var escola in escolas)
        {
            if (escolasDoAgrupamento.Contains(escola.CodigoEscola)) //O MCM na escola não cria oferta, apenas na rede Pública
            {
                // For each header with a line at this school, the first such line supplies the
                // year, course name and code. A second line at the same school in one header
                // therefore adds no course here, and Distinct removes repeats across headers.
                var escolaCursos = candidaturasXLSX.Values.Where(l => l.LinhasCandidatura.Any(f => f.CodigoEscola == escola.CodigoEscola))
                                                          .Select(
                                                              l =>
                                                                  new
                                                                  {
                                                                      l.LinhasCandidatura.First(t => t.CodigoEscola == escola.CodigoEscola)
                                                                          .AnoCurricular,
                                                                      l.LinhasCandidatura.First(t => t.CodigoEscola == escola.CodigoEscola)
                                                                          .NomeCurso,
                                                                      l.LinhasCandidatura.First(t => t.CodigoEscola == escola.CodigoEscola)
                                                                          .CodigoCurso
                                                                  }).Distinct();


                foreach (var curso in escolaCursos)
                {
                    // An offer is created only when none matches the school, curricular year and
                    // course code; the course name is not compared.
                    if (!ofertasDaRede.Any(
                            x => x.CodigoEscola == escola.CodigoEscola
                                && x.AnoCurricular == curso.AnoCurricular
                                && x.Curso == curso.CodigoCurso))
                    {
                        // Ano comes from the first matching entry of AnosCurricularesV2; an
                        // AnoCurricular of 0 with no entry throws here when anosCurriculares holds
                        // Tuple objects. Adding the new offer to ofertasDaRede stops duplicates for
                        // later schools in this loop.
                        var of = new OfertaDaRede
                        {
                            Ano = anosCurriculares.FirstOrDefault(x => x.Item1 == curso.AnoCurricular).Item2,
                            AnoCurricular = curso.AnoCurricular,
                            AnoLetivo = anoL,
                            CodigoEscola = escola.CodigoEscola,
                            Curso = curso.CodigoCurso,
                            NomeCurso = curso.NomeCurso,
                            NomeEscola = escola.NomeEscola,
                            NrTurmas = 0,
                            Observacoes = "Oferta criada pela importação de candidaturas",
                            VagasTotais = 0
                        };
                        OfertaDaRedeStore.Save(of);
                        ofertasDaRede.Add(of);
                    }
                }
            }
        }



        // Candidaturas holds the headers from candidaturasXLSX, one per portal number; unchanged
        // applications are not among them.
        var cand = new FeedbackImportacao();
        cand.Candidaturas = candidaturasXLSX.Values.ToList();
        cand.lIdPortalCandidaturas = new List<string>();
        if (candidaturasNoFicheiro.Any())
        {
            // Portal numbers known before the import but not produced by this file are returned
            // for the caller to decide on; when the file yields nothing and holds no stored one the
            // list stays empty, so an empty or filtered-out file never reports everything as removed.
            var idsCandidaturasEliminadas =
                idsMatriculaComHashes.Select(x => x.IdMatriculaDoPortal).ToList().Except(candidaturasNoFicheiro).ToList();
            cand.lIdPortalCandidaturas = idsCandidaturasEliminadas;
        }

        return cand;
    }

    /// <summary>
    /// Builds and saves one log text describing new, changed, ranking-lost, missing and unchanged
    /// preferences, counting only lines at the group's own schools. It edits the lists it receives,
    /// which is why LoadCandidaturas passes deep clones. It also queries the store for the stored
    /// lines of the same year or years to find those absent from the file.
    /// </summary>
    void BuildLog(
        List<CandidaturasCab> novas,
        List<CandidaturasCab> paraAtualizar,
        int idAnoCurricular,
        int anoL,
        List<CandidaturasCab> CandidaturasJaNoSistema
        )
    {
        // Labels for the curricular year ids. Only 1 and 5 to 16 are present, so every line that
        // reaches the text building below must carry one of those ids, or the dictionary lookup
        // throws KeyNotFoundException.
        var mapaAnos = new Dictionary<int, string>();
        mapaAnos[1] = "Pré-Escolar";
        mapaAnos[5] = "Básico (1º Ano)";
        mapaAnos[6] = "Básico (2º Ano)";
        mapaAnos[7] = "Básico (3º Ano)";
        mapaAnos[8] = "Básico (4º Ano)";
        mapaAnos[9] = "Básico (5º Ano)";
        mapaAnos[10] = "Básico (6º Ano)";
        mapaAnos[11] = "Básico (7º Ano)";
        mapaAnos[12] = "Básico (8º Ano)";
        mapaAnos[13] = "Básico (9º Ano)";
        mapaAnos[14] = "Secundário (10º Ano)";
        mapaAnos[15] = "Secundário (11º Ano)";
        mapaAnos[16] = "Secundário (12º Ano)";


        // Each list holds one text per preference in the form 'portal number, year label,
        // shortened school name', with ', course name' appended for secondary years or vocational
        // courses.
        var adcionadas = new List<string>();
        var atualizadas = new List<string>();
        var perdidaAvaliacao = new List<string>();
        var eliminadas = new List<string>();



        // Lines at schools outside GetEscolas are dropped from all three lists before any text is
        // built. Headers stay in the lists even when left with no lines.
        var escolasDoAgrupamento = MiniCentral.cnnService.GetEscolas().Select(x => x.CodEscola);

        //retirar preferencias que não pertencem ao agrupamento
        novas.ForEach(x => x.LinhasCandidatura.RemoveAll(f => !escolasDoAgrupamento.Contains(f.CodigoEscola)));
        paraAtualizar.ForEach(x => x.LinhasCandidatura.RemoveAll(f => !escolasDoAgrupamento.Contains(f.CodigoEscola)));
        CandidaturasJaNoSistema.ForEach(x => x.LinhasCandidatura.RemoveAll(f => !escolasDoAgrupamento.Contains(f.CodigoEscola)));

        // novas holds both brand-new headers and the clones that carry the new lines of changed
        // ones. For example, portal '123' with year 14 and course 'X' gives '123, Secundário (10º
        // Ano), ', then the school name passed through Encurtar, then ', X'.
        foreach (var cand in novas)
        {
            adcionadas.AddRange(cand.LinhasCandidatura.Select(x => cand.IdMatriculaDoPortal
                                                                + ", " + mapaAnos[x.AnoCurricular]
                                                                + ", " + x.NomeEscola.Encurtar()
                                                                + (mapaAnos[x.AnoCurricular].Contains("Secundário") || x.CursoProfissional ? ", " + x.NomeCurso : "")).Distinct());
        }

        // Only lines flagged ParaAtualizar are listed as changed. A changed header can also hold
        // new lines, and those are reported through novas instead.
        foreach (var cand in paraAtualizar)
        {
            atualizadas.AddRange(cand.LinhasCandidatura.FindAll(t => t.ParaAtualizar).Select(x => cand.IdMatriculaDoPortal
                                                              + ", " + mapaAnos[x.AnoCurricular]
                                                              + ", " + x.NomeEscola.Encurtar()
                                                              + (mapaAnos[x.AnoCurricular].Contains("Secundário") || x.CursoProfissional ? ", " + x.NomeCurso : "")).Distinct());
        }

        // A subset of the changed lines: those also flagged PerdeSeriacao. Such a line appears in
        // both sections.
        foreach (var cand in paraAtualizar)
        {
            perdidaAvaliacao.AddRange(cand.LinhasCandidatura.FindAll(t => t.ParaAtualizar && t.PerdeSeriacao).Select(x => cand.IdMatriculaDoPortal
                                                              + ", " + mapaAnos[x.AnoCurricular]
                                                              + ", " + x.NomeEscola.Encurtar()
                                                              + (mapaAnos[x.AnoCurricular].Contains("Secundário") || x.CursoProfissional ? ", " + x.NomeCurso : "")).Distinct());
        }


        // Stored preferences are fetched for the same scope as the import: years 1 and 5 together
        // in global mode, otherwise only idAnoCurricular.
        var iNiveisEnsino = idAnoCurricular.IsIn(new[] { 1, 5 }) ? new[] { 1, 5 }.ToList() : new List<int>() { idAnoCurricular };
        List<Candidatura> candidaturasSistema = CandidaturasStore.GetCandidaturas(anoL, iNiveisEnsino);


        // Portal numbers of new and changed headers count as present in the file, even when their
        // lines were all filtered out above.
        var candidaturasFicheiro = paraAtualizar.Select(x => x.IdMatriculaDoPortal).ToList();
        candidaturasFicheiro.AddRange(novas.Select(x => x.IdMatriculaDoPortal).ToList());

        // Unchanged headers are matched by header Id rather than by portal number.
        var idsCandidaturasJaNoSistema = CandidaturasJaNoSistema.Select(x => x.Id).ToList();

        // A stored line is listed as missing when its header's portal number is in neither the new
        // nor the changed lists and its header Id is not among the unchanged ones. Stored lines at
        // schools outside the group are not filtered out here.
        foreach (var candidatura in candidaturasSistema)
        {
            if (!candidaturasFicheiro.Contains(candidatura.Cabecalho.IdMatriculaDoPortal)
                && !idsCandidaturasJaNoSistema.Contains(candidatura.IdCandidaturasCab))
            {
                eliminadas.Add(candidatura.Cabecalho.IdMatriculaDoPortal
                               + ", " + mapaAnos[candidatura.AnoCurricular]
                               + ", " + candidatura.NomeEscola.Encurtar()
                               + (mapaAnos[candidatura.AnoCurricular].Contains("Secundário") || candidatura.CursoProfissional ? ", " + candidatura.NomeCurso : ""));
            }
        }


        // The text starts with the current user name and a blank line. Each non-empty section adds
        // a count and one line per distinct entry, and sections with no entries are left out.
        var log = "Importação realizada por: " + MiniCentral.cnnService.GetUserName() + System.Environment.NewLine + System.Environment.NewLine;
        if (adcionadas.Any())
        {
            // Counts use Distinct, so the same text produced twice, for example by two rows
            // sharing a portal number, is counted once.
            log += adcionadas.Distinct().Count() + " novas preferências criadas:\r\n"
                + string.Join(System.Environment.NewLine, adcionadas.Distinct().ToArray()) + "\r\n\r\n";
        }

        if (atualizadas.Any())
        {
            log += atualizadas.Distinct().Count() + " preferências com alterações (devem ser reavalidadas para serem seriadas):\r\n"
                + string.Join(System.Environment.NewLine, atualizadas.Distinct().ToArray()) + "\r\n\r\n";
        }
        if (perdidaAvaliacao.Any())
        {
            log += perdidaAvaliacao.Distinct().Count() + " preferências com perca de avaliação (devem ser reavalidadas para serem seriadas):\r\n"
                + string.Join(System.Environment.NewLine, perdidaAvaliacao.Distinct().ToArray()) + "\r\n\r\n";
        }
        if (eliminadas.Any())
        {
            log += eliminadas.Distinct().Count() + " preferências já importadas não encontradas (decidir se devem excluir-se):\r\n"
                + string.Join(System.Environment.NewLine, eliminadas.Distinct().ToArray()) + "\r\n\r\n";
        }

        // The unchanged count sums the lines left after the school filter, so unchanged
        // preferences at other schools are not counted. No line break follows this last section.
        if (idsCandidaturasJaNoSistema.Any())
        {
            log += CandidaturasJaNoSistema.Sum(x => x.LinhasCandidatura.Count()) + " preferências mantêm-se inalteradas";
        }
        //nao alteradas

        LogStore.Save(new MiniCentralMatriculas.BDObjects.Log() { Data = System.DateTime.Now, LogText = log });
    }

    /// <summary>
    /// Finds a course in Listas.Cursos by name. Item1 is the course code and Item2 the listed name.
    /// Item3 is true unless the code is one of the eight in the fixed list, and LoadCandidaturas
    /// stores it as CursoProfissional.
    /// </summary>
    Tuple<int, string, bool> GetCurso(string nomeCurso)
    {
        // The search key is lower-cased, has 'técnico/a' reduced to 'técnico', has 'variante de '
        // removed and has all spaces stripped, so 'Técnico/a de Informática' gives
        // 'técnicodeinformática'. A candidate is kept when its name, normalised the same way
        // except for 'variante de ', contains this key.
        string nomeCursoPesquisa = nomeCurso.ToLower().Replace("técnico/a", "técnico").Replace("variante de ", "").Replace(" ", "");

        var results = Listas.Cursos()
            .FindAll(x => x.Item2.ToLower().Replace("técnico/a", "técnico").Replace(" ", "")
            .Contains(nomeCursoPesquisa.ToLower()));

        if (results != null)
        {
            // The candidate filter alone allows partial matches, so a second test requires the
            // same number of words and the same text once the words are joined and '/a' is
            // removed. This test uses the original name, so a 'variante de' that was stripped from
            // the search key still counts here.
            var palavrasNome = nomeCurso.ToLower().Split(' ');

            foreach (var resultado in results)
            {
                string[] palavrasResultado = resultado.Item2.Replace("Ensino Secundário, ", "").ToLower().Split(' ');
                // Example: the name 'Técnico de Informática' (3 words) against 'Ensino Secundário,
                // Técnico/a de Informática'. Dropping the prefix leaves 3 words, and both sides
                // join to 'técnicodeinformática' once '/a' is removed, so they match. The prefix
                // is removed before lower-casing, so it is stripped only with that exact
                // capitalisation.
                if (palavrasResultado.Length == palavrasNome.Length && string.Equals(string.Join("", palavrasResultado).Replace("/a", ""), string.Join("", palavrasNome).Replace("/a", "")))
                {
                    // The first candidate that passes both tests wins, in the order Listas.Cursos
                    // returns them.
                    return new Tuple<int, string, bool>(resultado.Item1, resultado.Item2,
                    !resultado.Item1.IsIn(new[] { 480, 521, 276, 277, 278, 279, 280, 281 })
                    );
                }
            }
        }

        // With no match the code is 0 and the given name comes back unchanged, so the preference
        // keeps the file's course text.
        return new Tuple<int, string, bool>(0, nomeCurso, false);
    }


    /// <summary>
    /// Shorthand for CInteger with 0 as the fallback.
    /// </summary>
    public int CInteger(string Valor)
    {
        return CInteger(Valor, 0);
    }

    /// <summary>
    /// Returns the parsed integer, or ifCant when int.TryParse fails: '42' gives 42, while '4.2',
    /// '' or null give ifCant. TryParse always overwrites i, so the fallback comes only from the
    /// failed branch.
    /// </summary>
    public int CInteger(string Valor, int ifCant)
    {

        int i = ifCant;
        if (!int.TryParse(Valor, out i))
        {
            return ifCant;
        }
        return i;
    }

    /// <summary>
    /// One school preference as read from a row, before it becomes a Candidatura line. Ordem is the
    /// P1 to P5 position. The whole object is serialised with ToJson into the preference hash, so
    /// adding or renaming a property changes every preference hash compared against stored ones.
    /// </summary>
    class Escola
    {
        public int Ordem { get; set; }
        public int CodigoEscolaGEPE { get; set; }
        public string NomeEscola { get; set; }
        public bool TemIrmaos { get; set; }
        public string InfoIrmao { get; set; }
        public string ModalidadeEnsino { get; set; }
        public string TipoCurso { get; set; }
        public string Curso { get; set; }
        public string AnoTipoGrau { get; set; }
        public string RegimeEnsino { get; set; }
        public string DisciplinasOpcao { get; set; }

        public string NivelEnsino { get; set; }
        /// <summary>
        /// When true, LoadCandidaturas stores the line as forced by setting Forcado.
        /// </summary>
        public bool Colocado { get; set; }
    }

}
