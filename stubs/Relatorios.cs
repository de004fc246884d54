// Stand-in for Relatorios, the host's report library that no registry serves: the data classes
// of the two reports, with the members the module sets. The host renders them.
using System.Collections.Generic;

namespace Relatorios.Alunos.ListaDeEsperaCandidatosAOferta
{
    public class Dados
    {
        public string EscolaAnoCurricularCurso { get; set; }
        public List<Candidato> Candidatos { get; set; }

        public class Candidato
        {
            public string Nome { get; set; }
            public string NomeEE { get; set; }
            public string Contacto { get; set; }
            public string DataNascimento { get; set; }
        }
    }
}

namespace Relatorios.Alunos.ListaNominalCandidatosAdmitidosAOferta
{
    public class Dados
    {
        public string EscolaAnoCurricularCurso { get; set; }
        public List<string> Candidatos { get; set; }
        public string IDRelatorio { get; set; }
    }
}
