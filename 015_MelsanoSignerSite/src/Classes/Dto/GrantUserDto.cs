/*
 * Gathers the fields needed to create or update a user in Grant, either from a Grant user model or
 * from a participant model.
 */
using System;
using Grant.Id.Api.Models;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

using Api = Melsano.Signer.Api;

public class GrantUserDto
{
    public string Subject { get; set; }
    public string Name { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string Identifier { get; set; }
    public IdentifierTypes? IdentifierType { get; set; }
    public Guid? CreatedBySubscriptionId { get; set; }

    /// <summary>
    /// Subject comes from the Grant user's Id, while the identifier and its type are supplied
    /// separately by the caller.
    /// </summary>
    public GrantUserDto(UserModel user, string identifier, IdentifierTypes? identifierType, Guid? createdBySubscriptionId)
    {
        Subject = user.Id;
        Name = user.Name;
        Phone = user.Phone;
        Email = user.Email;
        Identifier = identifier;
        IdentifierType = identifierType;
        CreatedBySubscriptionId = createdBySubscriptionId;
    }

    /// <summary>
    /// Here the caller supplies the subject, and the identifier and its type come from the
    /// participant itself.
    /// </summary>
    public GrantUserDto(Api.Users.ParticipantUserModel participant, string subject, Guid? createdBySubscriptionId)
    {
        Subject = subject;
        Name = participant.Name;
        Phone = participant.Phone;
        Email = participant.Email;
        Identifier = participant.Identifier;
        IdentifierType = participant.IdentifierType;
        CreatedBySubscriptionId = createdBySubscriptionId;
    }
}
