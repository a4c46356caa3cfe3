/*
 * Remote signature state with a required nonce of at most 32 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Entities
{
    public class AuthenticationState : RemoteSignatureState
    {
        [Required]
        [MaxLength(32)]
        public string Nonce { get; set; }
    }
}
