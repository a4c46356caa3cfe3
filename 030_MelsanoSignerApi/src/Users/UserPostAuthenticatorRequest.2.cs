using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Request for a new authenticator post. Overwrite defaults to false.
    /// </summary>
    public class UserPostAuthenticatorRequest
    {

        /// <summary>
        /// Indica se a nova autenticação irá sobrescrever o participante identificado na assinatura, caso este já exista.
        /// </summary>
        public bool Overwrite { get; set; }

    }

}
