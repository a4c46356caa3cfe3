/*
 * Finger positions with implicit values 0 to 9, right hand first. With no converter attached, they
 * serialize as those numbers.
 */
namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Posição da Biometria Digital
    /// </summary>
    public enum Posicao
    {
        PolegarDireito,
        IndicadorDireito,
        DedoMedioDireito,
        DedoAnelarDireito,
        DedoMinimoDireito,
        PolegarEsquerdo,
        IndicadorEsquerdo,
        DedoMedioEsquerdo,
        DedoAnelarEsquerdo,
        DedoMinimoEsquerdo
    }
}
