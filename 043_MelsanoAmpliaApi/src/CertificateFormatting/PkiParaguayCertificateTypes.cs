using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum PkiParaguayCertificateTypes
    {
        Firma = 1,
        Sello = 2,
        Tributario = 3,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("Sello")] Seal = Sello,
        [Code("Firma")] Signature = Firma,
        [Code("Tributario")] Tax = Tributario,
        [Code("Firma")] Physical = Firma,
        [Code("Sello")] Legal = Sello,
        [Code("Tributario")] Organizational = Tributario,
        [Code("Firma")] FirmaFisica = Firma,
        [Code("Sello")] SelloAutomatico = Sello,
        [Code("Tributario")] SelloPublico = Tributario,
        [Code("Firma")] FirmaPersonaFisica = Firma,
        [Code("Sello")] SigilloFuncionarioPublico = Sello,
        [Code("Tributario")] SigilloTributos = Tributario,
        [Code("Firma")] DigitalSignature = Firma,
        [Code("Sello")] DigitalSeal = Sello,
        [Code("Tributario")] DigitalTaxSignature = Tributario,
    }
}
