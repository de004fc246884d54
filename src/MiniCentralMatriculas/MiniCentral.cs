using MiniCentralMatriculas.Services;

namespace MiniCentralMatriculas
{
    /// <summary>
    /// Arranque do módulo: guarda o serviço da aplicação anfitriã e prepara a base de dados.
    /// </summary>
    public static class MiniCentral
    {
        public static IInovarAlunosService cnnService;

        public static void Start(IInovarAlunosService service)
        {
            cnnService = service;
            InitDB.Start();
        }
    }
}
