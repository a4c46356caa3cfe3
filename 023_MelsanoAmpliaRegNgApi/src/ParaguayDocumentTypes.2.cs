/*
 * Paraguayan document kinds with Code strings, valued 1 and 2.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum ParaguayDocumentTypes
    {
        [Melsano.DataAnnotations.Code("CI")]
        CedulaDeIdentidad = 1,
        [Melsano.DataAnnotations.Code("PAS")]
        Pasaporte
    }
}
