/*
 * Pairs an Email-attributed address with an optional notification language.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api.Documents
{
    public class NotifiedEmailData
    {
        [Email]
        public string Email { get; set; }
        public NotificationLanguage? NotificationLanguage { get; set; }
    }
}
