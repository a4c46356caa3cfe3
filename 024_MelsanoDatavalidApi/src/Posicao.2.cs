/*
 * Numbered from 0: the five Direito members take 0–4 and the matching Esquerdo members take 5–9,
 * so an unset Posicao reads as PolegarDireito.
 */
namespace Melsano.Datavalid.Api
{
    public enum Posicao
    {
        PolegarDireito = 0,
        IndicadorDireito = 1,
        DedoMedioDireito = 2,
        DedoAnelarDireito = 3,
        DedoMinimoDireito = 4,

        PolegarEsquerdo = 5,
        IndicadorEsquerdo = 6,
        DedoMedioEsquerdo = 7,
        DedoAnelarEsquerdo = 8,
        DedoMinimoEsquerdo = 9,
    }
}
