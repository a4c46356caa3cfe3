/*
 * Participant delivery channels numbered 0 to 2, with no Code strings, unlike RecipientType.
 */
namespace Melsano.Signer.Api
{
    public enum ParticipantRecipientType
    {
        Email = 0,
        SMS = 1,
        Whatsapp = 2
    }
}
