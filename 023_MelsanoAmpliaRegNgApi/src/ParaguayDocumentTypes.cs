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
        [Code("CI")] Cedula = CedulaDeIdentidad, // the same types under their other names: the holder type is read as Pasaporte (subject label) and cast to the PKI types by value, and as Cedula/Passport (RestBio)
        [Code("PAS")] Passport = Pasaporte,
    }
}
