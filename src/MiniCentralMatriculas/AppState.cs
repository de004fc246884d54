namespace MiniCentralMatriculas
{
    /// <summary>
    /// Estado da aplicação; o ano letivo vem do serviço da aplicação anfitriã.
    /// </summary>
    class AppState
    {
        public static readonly AppState Instance = new AppState();

        public int AnoLetivo
        {
            get { return MiniCentral.cnnService.GetAnoLetivo(); }
        }
    }
}
