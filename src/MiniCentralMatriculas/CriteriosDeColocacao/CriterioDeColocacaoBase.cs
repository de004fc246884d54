using System;
using MiniCentralMatriculas.BDObjects;

namespace MiniCentralMatriculas.CriteriosDeColocacao
{
    /// <summary>
    /// Base dos critérios de colocação: cada critério devolve um valor de largura fixa, MAX quando
    /// o candidato cumpre o critério e MIN quando não cumpre, para que a concatenação dos valores
    /// ordene as candidaturas.
    /// </summary>
    abstract class CriterioDeColocacaoBase
    {
        public const string MAX = "99999";
        public const string MIN = "00000";

        public string Id => GetType().Name;

        public virtual bool Descontinuado => false;

        public abstract string DescricaoBreve { get; }

        public abstract string Calcular(Candidatura c, OfertaDaRede o);

        /// <summary>
        /// Resultado legível: "Sim" para MAX, "Não" para MIN, o próprio valor nos restantes casos
        /// </summary>
        public virtual string Exibir(Candidatura c, OfertaDaRede o)
        {
            string valor = Calcular(c, o);
            if (valor == MAX) return "Sim";
            if (valor == MIN) return "Não";
            return valor;
        }

        /// <summary>
        /// Idade em anos completos na data de referência
        /// </summary>
        protected static int Age(DateTime nascimento, DateTime referencia)
        {
            int idade = referencia.Year - nascimento.Year;
            if (nascimento.Date > referencia.Date.AddYears(-idade)) idade--;
            return idade;
        }

        /// <summary>
        /// MAX menos n, escrito com a largura de MAX, para que um n menor fique mais acima
        /// </summary>
        protected static string AsValueStringDescending(double n)
        {
            return (int.Parse(MAX) - n).ToString(new string('0', MAX.Length), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
