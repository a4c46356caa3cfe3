/*
 * Asks for an account recovery code for one Subject, which must be non-empty.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.CodeVerification
{
    public class AccountRecoveryCodeVerificationRequestData
    {
        [Required]
        public string Subject { get; set; }
    }
}
