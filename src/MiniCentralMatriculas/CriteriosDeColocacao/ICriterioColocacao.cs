using MiniCentralMatriculas.BDObjects;

namespace MiniCentralMatriculas.CriteriosDeColocacao
{
    /// <summary>
    /// Implemetações de criterios pelos quais se rege a colocação de um candidato numa oferta
    /// </summary>
    interface ICriterioColocacao
    {
        /// <summary>
        /// Identificadior único deste critério
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Descrição completa do critério
        /// </summary>
        string Descricao { get; }
        /// <summary>
        /// Descrição curta
        /// </summary>
        string DescricaoBreve { get; }
        /// <summary>
        /// Boolean que indica se está ou não descontinuado
        /// </summary>
        bool Descontinuado { get; }

        /// <summary>
        /// Calcula o indice de ordenação para a candidatura e oferta indicadas
        /// </summary>
        /// <param name="c"></param>
        /// <param name="o"></param>
        /// <returns>HDL da hierarquia dados por esta regra</returns>
        string Calcular(Candidatura c, OfertaDaRede o);

        /// <summary>
        /// Calcula o indice de ordenação para a candidatura e oferta indicadas e mostra o resultado de forma leglível para o utilizador
        /// </summary>
        /// <param name="c"></param>
        /// <param name="o"></param>
        /// <returns>Texto legível</returns>
        string Exibir(Candidatura c, OfertaDaRede o);
    }
}
