namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum IxnotoCertificateTypes
    {
        PersonaNatural = 1,
        PersonaJuridica = 2,
    }
}
