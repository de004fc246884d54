using System;
using System.Collections.Generic;

namespace MiniCentralMatriculas.Services
{
    /// <summary>
    /// Listas fixas de anos curriculares e cursos. Os códigos dos cursos ficam abaixo dos do
    /// CursosManager, que começam em 1000000.
    /// </summary>
    static class Listas
    {
        /// <summary>
        /// Anos curriculares: 1 é o pré-escolar, 5 a 16 são o 1º ao 12º ano
        /// </summary>
        public static List<Tuple<int, string>> AnosCurricularesV2()
        {
            var anos = new List<Tuple<int, string>> { Tuple.Create(1, "Pré-Escolar") };
            for (int ano = 1; ano <= 12; ano++)
                anos.Add(Tuple.Create(ano + 4, ano + "º Ano"));
            return anos;
        }

        /// <summary>
        /// Cursos de um ano curricular abaixo do 10º ano, a começar pelo curso regular do ano
        /// </summary>
        public static List<Tuple<int, string>> CursosPorAno(int anoCurricular)
        {
            var cursos = new List<Tuple<int, string>>();
            if (anoCurricular == 1)
                cursos.Add(Tuple.Create(1, "Educação Pré-Escolar"));
            else if (anoCurricular >= 5 && anoCurricular <= 8)
                cursos.Add(Tuple.Create(2, "Ensino Básico, 1º Ciclo"));
            else if (anoCurricular >= 9 && anoCurricular <= 10)
                cursos.Add(Tuple.Create(3, "Ensino Básico, 2º Ciclo"));
            else if (anoCurricular >= 11 && anoCurricular <= 13)
                cursos.Add(Tuple.Create(4, "Ensino Básico, 3º Ciclo"));
            return cursos;
        }

        /// <summary>
        /// Catálogo do secundário: os cursos científico-humanísticos (não profissionais) e alguns
        /// cursos profissionais
        /// </summary>
        public static List<Tuple<int, string>> Cursos()
        {
            return new List<Tuple<int, string>>
            {
                Tuple.Create(276, "Ensino Secundário, Ciências e Tecnologias"),
                Tuple.Create(277, "Ensino Secundário, Ciências Socioeconómicas"),
                Tuple.Create(278, "Ensino Secundário, Línguas e Humanidades"),
                Tuple.Create(279, "Ensino Secundário, Artes Visuais"),
                Tuple.Create(280, "Ensino Secundário, Ciências Sociais e Humanas"),
                Tuple.Create(281, "Ensino Secundário, Línguas e Literaturas"),
                Tuple.Create(480, "Ensino Secundário, Ciências e Tecnologias do Desporto"),
                Tuple.Create(521, "Ensino Secundário, Artes do Espetáculo"),
                Tuple.Create(601, "Técnico/a de Informática de Gestão"),
                Tuple.Create(602, "Técnico/a de Turismo"),
                Tuple.Create(603, "Técnico/a de Multimédia"),
                Tuple.Create(604, "Técnico/a de Gestão e Programação de Sistemas Informáticos")
            };
        }
    }
}
