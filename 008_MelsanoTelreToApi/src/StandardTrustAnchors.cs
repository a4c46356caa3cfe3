/*
 * Built-in trust anchor choices numbered from zero; the default is PkiBrazil.
 */
namespace Melsano.TelreTo.Api
{
	public enum StandardTrustAnchors
	{
		PkiBrazil = 0,
		GovBR = 1,
		FendaVan = 2,
	}
}
