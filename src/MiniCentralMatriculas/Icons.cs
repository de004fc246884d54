/*
 * Lists status and action icons; each member carries the image file name in its Description
 * attribute.
 */
using System.ComponentModel;

namespace MiniCentralMatriculas
{
    enum Icons
    {
        [Description("bola_amarela.png")]
        BolaAmarela,
        [Description("bola_verde.png")]
        BolaVerde,
        [Description("bola_vermelha.png")]
        BolaVermelha,
        [Description("btflat_eliminar_ativo.png")]
        Eliminar,
        [Description("unlocked.png")]
        Locked,
        [Description("PM.png")]
        Pm
    }
}
