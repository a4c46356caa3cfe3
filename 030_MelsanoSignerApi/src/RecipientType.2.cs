/*
 * Delivery channels numbered 0 to 3 with Code strings; this set includes Push, which
 * ParticipantRecipientType lacks.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum RecipientType
    {
        [Code("EMAIL")] Email = 0,
        [Code("SMS")] Sms = 1,
        [Code("PUSH")] Push = 2,
        [Code("WPP")] Whatsapp = 3
    }
}
