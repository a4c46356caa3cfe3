/*
 * Participant field to search by; Name is 0 and thus the default.
 */
namespace Melsano.Signer.Api
{
    public enum ParticipantQueryTypes
    {
        Name = 0,
        Identifier = 1,
        Email = 2,
        Phone = 3
    }
}
