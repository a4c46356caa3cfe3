/*
 * Copies a ParticipantUserModel field by field. The Identifiers list is rebuilt from each item's
 * own Clone, so the copy gets a new list rather than sharing the original one. A null list stays
 * null.
 */
using Melsano.Signer.Api.Users;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Signer.Site.Classes;

public static class ApiExtensions
{
    public static ParticipantUserModel Clone(this ParticipantUserModel participant)
        => new ParticipantUserModel
        {
            Id = participant.Id,
            Email = participant.Email,
            IdentifierType = participant.IdentifierType,
            Identifier = participant.Identifier,
            Identifiers = participant.Identifiers?.Select(i => i.Clone()).ToList(),
            Name = participant.Name,
            Phone = participant.Phone
        };
}
