/*
 * Carries a subject and a code to verify for account recovery; Required rejects either when it is
 * null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.CodeVerification
{
    public class AccountRecoveryCodeVerificationData
    {
        [Required]
        public string Subject { get; set; }

        [Required]
        public string Code { get; set; }
    }
}
