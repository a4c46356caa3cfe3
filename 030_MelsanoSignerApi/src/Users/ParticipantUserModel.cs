/*
 * Participant entry whose fields are all optional apart from the checks it declares: Name is
 * capped at 200 characters and both email fields must pass the Email attribute. It implements the
 * same two user interfaces as RecipientUserModel, but adds SocialName, OperatorEmail and these
 * checks.
 */
using Melsano.DataAnnotations;
using Melsano.Signer.Api.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public class ParticipantUserModel : IUserWithIdentifiers, IUserBasicInformation
    {
        public Guid? Id { get; set; }

        [MaxLength(200)]
        public string Name { get; set; }

        public string SocialName { get; set; }

        /// <summary>
        /// Nullable, so an Identifier can arrive without a stated type.
        /// </summary>
        public IdentifierTypes? IdentifierType { get; set; }

        public string Identifier { get; set; }

        public List<UserIdentifierModel> Identifiers { get; set; }

        [Email]
        public string Email { get; set; }

        public string Phone { get; set; }

        [Email]
        public string OperatorEmail { get; set; }

        [SwaggerExclude]
        public Guid? CreatedBySubscriptionId { get; set; }
    }
}
