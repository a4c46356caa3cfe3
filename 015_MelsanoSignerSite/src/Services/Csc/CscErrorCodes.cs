namespace Melsano.Signer.Site.Services.Csc;

/// <summary>
/// Erros conhecidos na comunicação com os serviços CSC.
/// </summary>
public enum CscErrorCodes
{
    /// <summary>
    /// Usuário inexistente.
    /// </summary>
    UserIdDoesNotExist = 59009,

    /// <summary>
    /// Usuário duplicado.
    /// </summary>
    UserIdAlreadyRegistered = 59011,

    /// <summary>
    /// O alias de chave já existe.
    /// </summary>
    KeyAlreadyExists = 59032,

    /// <summary>
    /// ID de usuário inválido ou senha incorreta.
    /// </summary>
    UserIdOrPasswordIsInvalid = 59033,

    /// <summary>
    /// O usuário não possui certificado.
    /// </summary>
    UserCertificateDoesNotExist = 59034,

    /// <summary>
    /// Limite no número de chaves atingido.
    /// </summary>
    KeyLimitReached = 59035,

    /// <summary>
    /// O status do usuário está inativo ou bloqueado.
    /// </summary>
    UserStatusIsInactiveOrBlocked = 59036,

    /// <summary>
    /// Token de autorização inválido ou expirado.
    /// </summary>
    OtpIsInvalidOrExpired = 59080,

    /// <summary>
    /// Alias de chave inválido.
    /// </summary>
    InvalidKeyAlias = 59107
}
