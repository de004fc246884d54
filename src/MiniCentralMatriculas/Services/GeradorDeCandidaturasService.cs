/*
 * Imports applications from a spreadsheet in steps that share the sheet table and the loaded
 * results between calls. CheckCodEscolas reads the first sheet and collects the names of schools
 * whose code in any of the five preference columns equals the agrupamento code. The caller maps
 * those names to codes, and UpdateCodigosEscola writes the codes back into the table.
 * ProcessarCandidaturasXLSX then runs the importer on that edited table, using the hashes already
 * stored for the year pair, and keeps the resulting applications. SaveLoadedData writes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using InovarMais.Core.Extensions.Data;

using MiniCentralMatriculas.BDObjects;

namespace MiniCentralMatriculas.Services
{
    /// <summary>
    /// An instance holds one file's state, so a new file needs a new instance.
    /// </summary>
    class GeradorDeCandidaturasService
    {
        public GeradorDeCandidaturasService(int _anoLetivo, int _anoCurricular, string _username)
        {
            AnoLetivo = _anoLetivo;
            AnoCurricular = _anoCurricular;
            UserName = _username;
        }

        #region Variáveis

        private int AnoCurricular;
        private int AnoLetivo;
        private string UserName;

        /// <summary>
        /// Set only when an import yields applications, and read by SaveLoadedData.
        /// </summary>
        private List<CandidaturasCab> LoadedData;
        /// <summary>
        /// Filled by CheckCodEscolas or by the first ProcessarCandidaturasXLSX call, then edited in
        /// place by UpdateCodigosEscola.
        /// </summary>
        private DataTable fileDT;

        #endregion Variáveis

        #region Métodos

        /// <summary>
        /// Always re-reads the file, replacing any table already loaded.
        /// </summary>
        public Dictionary<string, string> CheckCodEscolas(string filePath)
        {
            fileDT = i9.ExcelManager.Extensions.ExportFirstSheetToDataTable(filePath, true);

            int codEscola = MiniCentral.cnnService.GetCodigoAgrupamento();

            // The P4 code and name columns have two spaces in their headers. The filter compares
            // as text, so codes must match the spreadsheet value exactly.
            DataRow[] rows = fileDT.Select($"[P1 Cod Escola] = '{codEscola}' OR [P2 Cod Escola] = '{codEscola}' OR [P3 Cod Escola] = '{codEscola}' OR [P4  Cod Escola] = '{codEscola}' OR [P5 Cod Escola] = '{codEscola}'");
            Dictionary<string, string> escolasInvalidas = new Dictionary<string, string>();

            foreach (DataRow row in rows)
            {
                string codP1 = row.Try("P1 Cod Escola");
                string codP2 = row.Try("P2 Cod Escola");
                string codP3 = row.Try("P3 Cod Escola");
                string codP4 = row.Try("P4  Cod Escola");
                string codP5 = row.Try("P5 Cod Escola");
                string nomeP1 = row.Try("P1 Nome Escola");
                string nomeP2 = row.Try("P2 Nome Escola");
                string nomeP3 = row.Try("P3 Nome Escola");
                string nomeP4 = row.Try("P4  Nome Escola");
                string nomeP5 = row.Try("P5 Nome Escola");

                // Keys are school names, so a name found on many rows or in several columns is
                // stored once. Values start empty for the caller to fill with codes. For example,
                // a row whose P2 code equals the agrupamento code and whose P2 name is N adds key
                // N.
                if (codP1 == codEscola.ToString()) escolasInvalidas[nomeP1] = "";
                if (codP2 == codEscola.ToString()) escolasInvalidas[nomeP2] = "";
                if (codP3 == codEscola.ToString()) escolasInvalidas[nomeP3] = "";
                if (codP4 == codEscola.ToString()) escolasInvalidas[nomeP4] = "";
                if (codP5 == codEscola.ToString()) escolasInvalidas[nomeP5] = "";
            }

            return escolasInvalidas;
        }

        /// <summary>
        /// Needs fileDT already loaded by CheckCodEscolas or ProcessarCandidaturasXLSX; called
        /// first it would throw NullReferenceException.
        /// </summary>
        public void UpdateCodigosEscola(Dictionary<string, string> codEscolas)
        {
            foreach (DataRow row in fileDT.Rows)
            {
                string nomeP1 = row.Try("P1 Nome Escola");
                string nomeP2 = row.Try("P2 Nome Escola");
                string nomeP3 = row.Try("P3 Nome Escola");
                string nomeP4 = row.Try("P4  Nome Escola");
                string nomeP5 = row.Try("P5 Nome Escola");

                // Applies to every row, not only the rows CheckCodEscolas returned, so any column
                // naming a mapped school gets the new code. Names missing from the map keep their
                // existing codes.
                if (codEscolas.ContainsKey(nomeP1)) row["P1 Cod Escola"] = codEscolas[nomeP1];
                if (codEscolas.ContainsKey(nomeP2)) row["P2 Cod Escola"] = codEscolas[nomeP2];
                if (codEscolas.ContainsKey(nomeP3)) row["P3 Cod Escola"] = codEscolas[nomeP3];
                if (codEscolas.ContainsKey(nomeP4)) row["P4  Cod Escola"] = codEscolas[nomeP4];
                if (codEscolas.ContainsKey(nomeP5)) row["P5 Cod Escola"] = codEscolas[nomeP5];
            }
        }

        public string ProcessarCandidaturasXLSX(string filePath)
        {
            // A table already loaded is reused and filePath is ignored, which keeps the code edits
            // made by UpdateCodigosEscola.
            if (fileDT == null)
            {
                //Lê o Excel
                fileDT = i9.ExcelManager.Extensions.ExportFirstSheetToDataTable(filePath, true);
            }

            //Carrega os Hashes gravados
            var hashes = CandidaturasStore.GetHashes(AnoLetivo, AnoCurricular);

            //Processa o Excel
            var res = new ImportadorXLSX().LoadCandidaturas(fileDT, hashes, AnoLetivo, AnoCurricular);

            //Guarda a Lista das Candidaturas Prontas para Gravar
            if (!res.Candidaturas.Any())
            {
                // On this path LoadedData keeps whatever an earlier successful call stored.
                return ("Não foi possível carregar as candidaturas." + Environment.NewLine +
                    "Não foram encontrados novos dados para importar.");
            }

            LoadedData = res.Candidaturas;
            // An empty string signals success. Any other value is a message for the user.
            return "";
        }

        public void SaveLoadedData()
        {
            // Does nothing until an import has produced applications.
            if (LoadedData == null) return;
            CandidaturasStore.SaveCandidaturasImportacao(LoadedData, AnoLetivo, AnoCurricular);
        }

        #endregion Métodos
    }
}
