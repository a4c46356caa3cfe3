/*
 * Names the ten fingers, right thumb to right little finger, then left in the same order; values
 * run 0 to 9.
 */
namespace Melsano.SerproClient.Api;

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
