/*
 * Declares token retrieval per Acertpix service type, plus the enums for response status, document
 * type and biometric status.
 */
namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;

public interface IAcertpixAuthenticator
{
    Task<TokenInfo> GetTokenAsync(
        AcertpixServiceTypes type,
        CancellationToken cancellationToken = default(CancellationToken)
    );
}

public enum AcertpixResponseStatus
{
    /// <summary>
    /// Sucesso
    /// </summary>
    Success = 0,
    Error = 1
}

public enum AcertPixTipoDocumento
{
    RG = 0,
    CNH = 1,
    Outros = 2,
    DNI = 3,
    /// <summary>
    /// CIN jumps to 7 and values 4 to 6 are left undefined, so casting 4 yields an unnamed enum
    /// value.
    /// </summary>
    CIN = 7
}

public enum AcertpixServiceTypes
{
    /// <summary>
    /// EnumMember gives each type its serialized text, such as "Documentoscopia Pro" with a space,
    /// for serializers that honour the attribute.
    /// </summary>
    [System.Runtime.Serialization.EnumMember(Value = "Documentoscopia Pro")]
    DocumentoscopiaPro,
    [System.Runtime.Serialization.EnumMember(Value = "Documentoscopia Score")]
    DocumentoscopiaScore,
    [System.Runtime.Serialization.EnumMember(Value = "Facematch")]
    Facematch,
    [System.Runtime.Serialization.EnumMember(Value = "Documentoscopia Lite")]
    DocumentoscopiaLite,
    [System.Runtime.Serialization.EnumMember(Value = "Lite")]
    Lite,
}

public enum BiometriaStatus
{
    SemBiometria = 0,
    Reconhecido = 1,
    NaoReconhecido = 2,
    Indeterminado = 3
}
