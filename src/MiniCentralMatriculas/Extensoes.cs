using System.Collections.Generic;
using System.Linq;

namespace MiniCentralMatriculas
{
    static class Extensoes
    {
        /// <summary>
        /// Verdadeiro quando a sequência tem pelo menos um elemento
        /// </summary>
        public static bool HasItems<T>(this IEnumerable<T> lista)
        {
            return lista != null && lista.Any();
        }

        /// <summary>
        /// Encurta o nome de uma escola pelas abreviaturas usuais, e.g. "Escola Básica de X" dá "EB de X"
        /// </summary>
        public static string Encurtar(this string nomeEscola)
        {
            return nomeEscola.Replace("Agrupamento de Escolas", "AE")
                .Replace("Escola Básica e Secundária", "EBS")
                .Replace("Escola Básica", "EB")
                .Replace("Escola Secundária", "ES")
                .Replace("Jardim de Infância", "JI");
        }
    }
}
