using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Paraguay holder document types
    /// </summary>
    public enum ParaguayDocumentTypes
    {
        /// <summary>
        /// Cédula de Identidad
        /// </summary>
        [Code("CI")]
        CedulaDeIdentidad = 1,

        /// <summary>
        /// Pasaporte
        /// </summary>
        [Code("PAS")]
        Pasaporte = 2,
        // Members the site (006) uses.
        [Code("CED")] Cedula = 3,
        [Code("PA")] Passport = 4,
    }
}
