/*
 * Runs the module end to end from empty databases, in the same order the screens follow. It
 * registers the admin connection, creates that database's modelpersistence table and starts the
 * module with the host service. It then imports the spreadsheet and prints the import log and the
 * offers of the school year. Last, it gives one offer a single vacancy, saves each of that offer's
 * lines again and prints the offer's placements, waiting list and admitted list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Shared;
using MiniCentralMatriculas;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Impressoes;
using MiniCentralMatriculas.Services;
using ServiceStack.OrmLite;

namespace Example
{
    /// <summary>
    /// A parte da aplicação anfitriã: prepara as bases de dados, arranca o módulo e usa-o como os
    /// ecrãs o usam: importa example/candidaturas.xlsx, dá vagas a uma oferta, seria as suas linhas
    /// e mostra os dados dos três relatórios dessa oferta.
    /// </summary>
    class Program
    {
        static void Main()
        {
            // Cada execução começa com bases de dados vazias, para que duas execuções mostrem o mesmo.
            File.Delete("minicm.db");
            // File.Delete does not throw when the file is absent, so the first run needs no
            // existing files.
            File.Delete("admin.db");

            // The AdminCnnStr entry must exist in the application configuration; without it the
            // indexer gives null and reading ConnectionString throws.
            SQL.SetConnectionString(BdItem.ADMIN, ConfigurationManager.ConnectionStrings["AdminCnnStr"].ConnectionString);
            SQL.X(BdItem.ADMIN, "create table modelpersistence (pk varchar(255) primary key, model text)");

            // Start stores the service in MiniCentral.cnnService before InitDB.Start, so AnoLetivo
            // and GetUserName below are answered by DemoInovarAlunos.
            MiniCentral.Start(new DemoInovarAlunos());

            Console.WriteLine("Tabelas do módulo:");
            using (var db = DbFactory.Get.OpenDbConnection())
            {
                // Shows the columns these four module tables have once Start has prepared the
                // database.
                foreach (var tabela in new[] { "MINICM_Candidatura", "MINICM_CandidaturasCab", "MINICM_OfertaDaRede", "MINICM_Log" })
                    Console.WriteLine("  " + tabela + ": " + string.Join(", ", db.GetColumnNames(tabela)));
            }

            // Importação do pré-escolar e 1º ano, como no ecrã de importação.
            int anoLetivo = AppState.Instance.AnoLetivo;
            string ficheiro = Path.Combine(AppContext.BaseDirectory, "candidaturas.xlsx");
            // The 1 is the code of Pré-Escolar in Listas.AnosCurricularesV2.
            var gerador = new GeradorDeCandidaturasService(anoLetivo, 1, MiniCentral.cnnService.GetUserName());

            Dictionary<string, string> escolasInvalidas = gerador.CheckCodEscolas(ficheiro);
            Console.WriteLine();
            Console.WriteLine("Escolas com o código do agrupamento (passam a 250041):");
            // ToList copies the keys before the loop writes a new value for each of them into the
            // same dictionary.
            foreach (var nome in escolasInvalidas.Keys.ToList())
            {
                Console.WriteLine("  " + nome);
                escolasInvalidas[nome] = "250041";
            }
            // The corrected codes are handed back before the file is processed, so the offers
            // created below use 250041.
            gerador.UpdateCodigosEscola(escolasInvalidas);

            string erro = gerador.ProcessarCandidaturasXLSX(ficheiro);
            // Any text other than "" is an error message; the run stops here and SaveLoadedData is
            // never called.
            if (erro != "")
            {
                Console.WriteLine(erro);
                return;
            }
            gerador.SaveLoadedData();

            Console.WriteLine();
            Console.WriteLine("Registo da importação:");
            using (var db = DbFactory.Get.OpenDbConnection())
                Console.WriteLine(db.Select<Log>(x => true).Last().LogText.TrimEnd());

            Console.WriteLine();
            Console.WriteLine("Ofertas criadas (" + anoLetivo + "):");
            List<OfertaDaRede> ofertas = OfertaDaRedeStore.GetAllByYear(anoLetivo);
            foreach (var o in ofertas)
                Console.WriteLine("  " + o.Id + ": " + o.CodigoEscola + " " + o.NomeEscola + " - " + o.Ano + " - " + o.NomeCurso + ", vagas " + o.VagasTotais);

            // O jardim de infância 645709 recebe uma vaga e as linhas que o pedem são seriadas.
            OfertaDaRede oferta = ofertas.First(x => x.CodigoEscola == 645709 && x.AnoCurricular == 1);
            oferta.VagasTotais = 1;
            // The vacancy is saved before the lines are read and saved again, so their new state
            // reflects one vacancy.
            OfertaDaRedeStore.Save(oferta);
            // With false, every line of the offer is returned, whether or not it is ranked, forced
            // or excluded.
            foreach (var linha in CandidaturasStore.GetCandidaturasPelaOferta(oferta.Id, false))
                CandidaturasStore.SaveCandidaturaELinha(linha, true);

            Console.WriteLine();
            Console.WriteLine("Colocações da oferta " + oferta.Id + " (" + oferta.VagasTotais + " vaga):");
            var outras = ofertas.FindAll(x => x.Id != oferta.Id);
            // The remaining offers are passed alongside the chosen one.
            var colocacoes = Colocacoes.DaReportDaOferta(oferta, outras);
            foreach (var c in colocacoes.DadosCandidaturas)
                Console.WriteLine("  " + c.Opcao + "ª opção  " + c.NomeAluno.PadRight(16) + (c.Situacao == "" ? "-" : c.Situacao).PadRight(3) + c.Criterio);
            Console.WriteLine("  Colocados: " + colocacoes.DadosEscola.TotalColocados + "; ficheiro: " + colocacoes.GetNomeFicheiro());

            var espera = ListaEspera.GetData(oferta.Id);
            Console.WriteLine();
            Console.WriteLine("Lista de espera de " + espera.EscolaAnoCurricularCurso + ":");
            foreach (var c in espera.Candidatos)
                Console.WriteLine("  " + c.Nome + ", " + c.DataNascimento + ", EE " + c.NomeEE + (c.Contacto == "" ? "" : ", " + c.Contacto.Replace(Environment.NewLine, " ")));

            var admitidos = ListaNominalColocadosOferta.GetData(oferta.Id);
            Console.WriteLine();
            Console.WriteLine("Lista nominal dos admitidos de " + admitidos.EscolaAnoCurricularCurso + ":");
            foreach (var nome in admitidos.Candidatos)
                Console.WriteLine("  " + nome);
        }
    }
}
