/*
 * Placement criteria that each score one candidature against one offer of the network. Each
 * criterion returns the base class's MAX string when its condition holds and MIN otherwise. Age
 * conditions are checked at fixed dates in the year after the candidature's AnoLetivo, using the
 * base class's Age helper. Four composite classes pair CandidatoNaoTardio with one age criterion
 * and pass only when both parts return MAX. CandidatoMaisNovoEmDias is the one criterion here that
 * yields a graded value instead of MAX or MIN, built from the candidate's age in days.
 */
using System;
using System.Numerics;

namespace MiniCentralMatriculas.CriteriosDeColocacao
{
    /// <summary>
    /// Passes a candidature only if it was submitted on time and CandidatoTem5AnosEm31Dez also
    /// passes; the three classes that follow repeat this pattern with other age criteria.
    /// </summary>
    class CandidatoNaoTardioTem5AnosEm31Dez : CriterioDeColocacaoBase, ICriterioColocacao
    {
        /// <summary>
        /// Static, so every instance of this class shares one pair of component criteria; the
        /// component classes keep no fields of their own.
        /// </summary>
        private static CandidatoNaoTardio c1 = new CandidatoNaoTardio();
        private static CandidatoTem5AnosEm31Dez c2 = new CandidatoTem5AnosEm31Dez();

        public override bool Descontinuado => false;

        /// <summary>
        /// Joins the component descriptions with " e ". Replace removes every period in the first
        /// text, not only the last, giving for example "A candidatura foi submetida no prazo legal
        /// e O candidato tem 5 anos à data de 31 de dezembro."
        /// </summary>
        public string Descricao => c1.Descricao.Replace(".", "") + " e " + c2.Descricao;

        public override string DescricaoBreve => c1.DescricaoBreve.Replace(".", "") + " e " + c2.DescricaoBreve;

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            // The || short-circuits, so the age check runs only when the timeliness check returned
            // MAX; any result other than MAX from either part gives MIN.
            if (c1.Calcular(c, o) != MAX || c2.Calcular(c, o) != MAX) return MIN;
            else return MAX;
        }
    }

    /// <summary>
    /// Same composition as the class above, but the age part requires exactly 4 years rather than
    /// at least 5.
    /// </summary>
    class CandidatoNaoTardioTem4AnosEm31Dez : CriterioDeColocacaoBase, ICriterioColocacao
    {
        private static CandidatoNaoTardio c1 = new CandidatoNaoTardio();
        private static CandidatoTem4AnosEm31Dez c2 = new CandidatoTem4AnosEm31Dez();

        public override bool Descontinuado => false;


        public string Descricao
        {
            get { return c1.Descricao.Replace(".", "") + " e " + c2.Descricao; }
        }
        public override string DescricaoBreve
        {
            get { return c1.DescricaoBreve.Replace(".", "") + " e " + c2.DescricaoBreve; }
        }

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            if (c1.Calcular(c, o) != MAX || c2.Calcular(c, o) != MAX) return MIN;
            else return MAX;
        }
    }

    class CandidatoNaoTardioTem3AnosEm15Set : CriterioDeColocacaoBase, ICriterioColocacao
    {
        private static CandidatoNaoTardio c1 = new CandidatoNaoTardio();
        private static CandidatoTem3AnosEm15Set c2 = new CandidatoTem3AnosEm15Set();

        public override bool Descontinuado => false;


        public string Descricao
        {
            get { return c1.Descricao.Replace(".", "") + " e " + c2.Descricao; }
        }
        public override string DescricaoBreve
        {
            get { return c1.DescricaoBreve.Replace(".", "") + " e " + c2.DescricaoBreve; }
        }

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            if (c1.Calcular(c, o) != MAX || c2.Calcular(c, o) != MAX) return MIN;
            else return MAX;
        }
    }

    class CandidatoNaoTardioTem3AnosEm31Dez : CriterioDeColocacaoBase, ICriterioColocacao
    {
        private static CandidatoNaoTardio c1 = new CandidatoNaoTardio();
        private static CandidatoTem3AnosEm31Dez c2 = new CandidatoTem3AnosEm31Dez();

        public override bool Descontinuado => false;


        public string Descricao
        {
            get { return c1.Descricao.Replace(".", "") + " e " + c2.Descricao; }
        }
        public override string DescricaoBreve
        {
            get { return c1.DescricaoBreve.Replace(".", "") + " e " + c2.DescricaoBreve; }
        }

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            if (c1.Calcular(c, o) != MAX || c2.Calcular(c, o) != MAX) return MIN;
            else return MAX;
        }
    }

    /// <summary>
    /// Has no Descontinuado override, so it keeps whatever the base class defines.
    /// </summary>
    class CandidatoBeneficiarioDeAse : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public string Descricao => "O candidato beneficia de apoio social escolar (escalões A, B ou C).";

        public override string DescricaoBreve => "Beneficia de ASE (A, B ou C).";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            // Only the confirmed flag decides; the A, B or C bracket named in the description is
            // not examined here.
            if (c.Cabecalho.EscalaoAbonoFamiliaConfirmado) return MAX;
            else return MIN;
        }
    }

    class CandidatoMaisNovoEmDias : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "O candidato é o mais novo (em dias) à data da colocação.";

        public override string DescricaoBreve => "Mais novo em dias.";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            // Counts days between the birth date and today, both at midnight, so the same
            // candidature scores differently on different days; for example, a birth 10 days ago
            // gives 10.
            TimeSpan ts = DateTime.Today - c.Cabecalho.DataNascimento.Date;
            double n = ts.TotalDays;
            // A birth date in the future gives a negative count, which is replaced by the numeric
            // value of MAX, so MAX has to parse as an int.
            if (n < 0) n = int.Parse(MAX);
            return AsValueStringDescending(n);
        }

        /// <summary>
        /// Declared with new, so it hides the base Exibir instead of overriding it and runs only
        /// through a reference typed as this class. It repeats the day count of Calcular and shows
        /// it raw, e.g. "10 dias".
        /// </summary>
        public new string Exibir(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            TimeSpan ts = DateTime.Today - c.Cabecalho.DataNascimento.Date;
            double n = ts.TotalDays;
            if (n < 0) n = int.Parse(MAX);
            return n + " dias";
        }
    }

    class CandidatoNaoTardio : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "A candidatura foi submetida no prazo legal.";

        public override string DescricaoBreve => "Submetida no prazo.";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            // Only the CandidaturaTardia flag decides; no dates are compared.
            if (!c.Cabecalho.CandidaturaTardia) return MAX;
            else return MIN;
        }
    }

    class CandidatoFrequentouEscolaNoAnoAnterior : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "O candidato frequentou a escola no ano letivo anterior (para efeitos de renovação de matricula).";

        public override string DescricaoBreve => "Frequentou a escola (renovação de matricula).";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            // Passes only when the previous year's school code equals the candidature's school
            // code; any difference gives MIN.
            if (c.Cabecalho.CodigoEscolaAnoAnterior != c.CodigoEscola) return MIN;
            return MAX;
        }
    }

    class CandidatoTem5AnosEm31Dez : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "O candidato tem 5 anos à data de 31 de dezembro.";

        public override string DescricaoBreve => "5 anos a 31 de dez.";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            // For AnoLetivo N the reference date is 31 December of N + 1.
            DateTime dataReferencia = new DateTime(c.Cabecalho.AnoLetivo + 1, 12, 31);

            // Any age of 5 or more passes; only younger candidates get MIN.
            if (Age(c.Cabecalho.DataNascimento, dataReferencia) < 5)
                return MIN;
            else
                return MAX;
        }
    }

    class CandidatoTem4AnosEm31Dez : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "O candidato tem 4 anos à data de 31 de dezembro.";

        public override string DescricaoBreve => "4 anos a 31 de dez.";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            DateTime dataReferencia = new DateTime(c.Cabecalho.AnoLetivo + 1, 12, 31);

            // Unlike the 5-year check, this requires Age to be exactly 4.
            if (Age(c.Cabecalho.DataNascimento, dataReferencia) != 4)
                return MIN;
            else
                return MAX;
        }
    }

    class CandidatoTem3AnosEm31Dez : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "O candidato tem 3 anos à data de 31 de dezembro.";

        public override string DescricaoBreve => "3 anos a 31 de dez.";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            DateTime dataReferenciaB = new DateTime(c.Cabecalho.AnoLetivo + 1, 9, 14);
            int ageB = Age(c.Cabecalho.DataNascimento, dataReferenciaB);

            DateTime dataReferencia = new DateTime(c.Cabecalho.AnoLetivo + 1, 12, 31);
            int age = Age(c.Cabecalho.DataNascimento, dataReferencia);

            // Requires Age 2 on 14 September and Age 3 on 31 December of the same year, so the
            // candidate's age must change between those dates; either mismatch gives MIN.
            if (ageB != 2 || age != 3)
                return MIN;
            else
                return MAX;
        }
    }

    class CandidatoTem3AnosEm15Set : CriterioDeColocacaoBase, ICriterioColocacao
    {
        public override bool Descontinuado => false;


        public string Descricao => "O candidato tem 3 anos à data de 15 de setembro.";

        public override string DescricaoBreve => "3 anos a 15 de set.";

        public override string Calcular(MiniCentralMatriculas.BDObjects.Candidatura c, MiniCentralMatriculas.BDObjects.OfertaDaRede o)
        {
            DateTime dataReferenciaA = new DateTime(c.Cabecalho.AnoLetivo + 1, 9, 15);
            int ageA = Age(c.Cabecalho.DataNascimento, dataReferenciaA);

            DateTime dataReferenciaB = new DateTime(c.Cabecalho.AnoLetivo + 1, 12, 31);
            int ageB = Age(c.Cabecalho.DataNascimento, dataReferenciaB);

            // Requires Age 3 on both 15 September and 31 December of AnoLetivo + 1, while
            // CandidatoTem3AnosEm31Dez tests the neighbouring date of 14 September.
            if (ageA != 3 || ageB != 3)
                return MIN;
            else
                return MAX;
        }
    }
}
