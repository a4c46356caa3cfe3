/*
 * Gathers a user's subject, name, phone, e-mail, identifier and creating subscription into one
 * shape, built from either a Grant.Id UserModel or a ParticipantUserModel.
 */
using Grant.Id.Api.Models;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using System;

namespace Melsano.Signer.Site.Classes.Dto
{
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
        /// Subject comes from user.Id; the identifier and its type come from the arguments, not
        /// from the user model.
        /// </summary>
        public GrantUserDto(UserModel user, string identifier, IdentifierTypes? identifierType, Guid? createdBySubscriptionId)
        {
            this.Subject = user.Id;
            this.Name = user.Name;
            this.Phone = user.Phone;
            this.Email = user.Email;
            this.Identifier = identifier;
            this.IdentifierType = identifierType;
            this.CreatedBySubscriptionId = createdBySubscriptionId;
        }

        /// <summary>
        /// Subject is passed in separately; name, contacts, identifier and identifier type all come
        /// from the participant.
        /// </summary>
        public GrantUserDto(ParticipantUserModel participant, string subject, Guid? createdBySubscriptionId)
        {
            this.Subject = subject;
            this.Name = participant.Name;
            this.Phone = participant.Phone;
            this.Email = participant.Email;
            this.Identifier = participant.Identifier;
            this.IdentifierType = participant.IdentifierType;
            this.CreatedBySubscriptionId = createdBySubscriptionId;
        }

    }
}
