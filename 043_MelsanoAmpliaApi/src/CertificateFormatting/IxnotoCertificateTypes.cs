using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum IxnotoCertificateTypes
    {
        PersonaNatural = 1,
        PersonaJuridica = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("PersonaJuridica")] Company = PersonaJuridica,
        [Code("PersonaNatural")] Person = PersonaNatural,
    }
}
