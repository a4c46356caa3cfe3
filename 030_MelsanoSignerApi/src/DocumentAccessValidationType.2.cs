using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// UserIdentifier is 1 and Login is 2; the later members continue at 3, 4 and 5. Zero names no
    /// member, so an unset value matches none of them. Each stored Code must stay unique.
    /// </summary>
    public enum DocumentAccessValidationType
    {
        /// <summary>
        /// Valida pelo identificador do usuário.
        /// </summary>
        [Code("UIDN")]
        UserIdentifier = 1,
        /// <summary>
        /// Valida pelo login do usuário.
        /// </summary>
        [Code("LOGN")]
        Login = 2,
        /// <summary>
        /// Valida se o usuário participa da organização.
        /// </summary>
        [Code("PORG")]
        ParticipateInOrganization,
        /// <summary>
        /// Valida o acesso ao documento.
        /// </summary>
        [Code("DACS")]
        HasAccessToDocument,
        /// <summary>
        /// Nenhum tipo de validação.
        /// </summary>
        [Code("NONE")]
        None
    }
}
