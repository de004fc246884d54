/*
 * Builds the waiting-list report for one offer, listing candidates who were not placed, highest
 * Rating first, with the guardian's name and contacts. Candidatures with Rating 0 are dropped
 * first, and placements are computed on the rest. Placed candidatures are then removed by Id from
 * a copy, and CandidaturasStore.GetCandidatosNaoColocados supplies the contact data that
 * MergeContactos formats.
 */
using InovarAlunos.Commons;
using MiniCentralMatriculas.BDObjects;
using MiniCentralMatriculas.Services;
using ServiceStack;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using static MiniCentralMatriculas.Services.CandidaturasStore;

namespace MiniCentralMatriculas.Impressoes
{
    public class ListaEspera
    {
        public static Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados GetData(int idOferta)
        {
            OfertaDaRede oferta = OfertaDaRedeStore.GetById(idOferta);

            List<Candidatura> lCandidaturasDaOferta = CandidaturasStore.GetCandidaturasPelaOferta(oferta.Id, false);
            // Done before placement is computed, so Rating 0 candidatures play no part in it and
            // never reach the list.
            lCandidaturasDaOferta.RemoveAll(x => x.Rating == 0);

            List<Candidatura> lCandidaturasColocadas = Helper.GetCandidaturasColocadas(lCandidaturasDaOferta, oferta.VagasTotais);
            List<int> lIdColocados = lCandidaturasColocadas.Select(x => x.Id).ToList();

            // Removal happens on a copy and compares by Id, so lCandidaturasDaOferta keeps all
            // rated candidatures.
            List<Candidatura> lCandidaturas = Extensions.Clone(lCandidaturasDaOferta);
            lCandidaturas.RemoveAll(x => lIdColocados.Contains(x.Id));

            List<CandidatoEEeContactos> lListaNaoColocados = CandidaturasStore.GetCandidatosNaoColocados(lCandidaturas, oferta).OrderByDescending(x => x.Rating).ToList();


            string nomeEscola = oferta.NomeEscola + " - " + oferta.Ano;
            // Curricular years 14 and above also show the course name.
            if (oferta.AnoCurricular >= 14)
                nomeEscola = nomeEscola + " - " + oferta.NomeCurso;

            Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados dt = new Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados();
            dt.EscolaAnoCurricularCurso = nomeEscola;
            dt.Candidatos = new List<Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados.Candidato>();
            lListaNaoColocados.ForEach(x =>
            {
                // TelemovelEE is passed as the first argument, so the mobile number comes before
                // the landline in the text.
                dt.Candidatos.Add(new Relatorios.Alunos.ListaDeEsperaCandidatosAOferta.Dados.Candidato()
                {
                    Nome = x.NomeAluno,
                    NomeEE = x.NomeEncEduc,
                    Contacto = MergeContactos(x.TelemovelEE, x.TelefoneEE, x.EmailEE),
                    DataNascimento = x.DataNascimento.ToString("dd-MM-yyyy")
                });
            });

            return dt;
        }

        /// <summary>
        /// Skips numbers equal to zero, joins the rest with " / " and puts a non-empty email on its
        /// own line. For example, (11, 22, "") gives "11 / 22", and (0, 0, email) gives a newline
        /// followed by the email.
        /// </summary>
        private static string MergeContactos(int telefone, int telemovel, string email)
        {
            List<string> contactosOrdem = new List<string>();
            if (telefone != 0)
                contactosOrdem.Add(telefone.ToString());
            if (telemovel != 0)
                contactosOrdem.Add(telemovel.ToString());

            string retString = string.Join(" / ", contactosOrdem);
            if (!string.IsNullOrEmpty(email))
            {
                retString = retString + Environment.NewLine + email;
            }

            return retString;
        }
    }
}
