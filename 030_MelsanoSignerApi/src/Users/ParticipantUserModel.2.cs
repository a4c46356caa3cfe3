/*
 * Describes a participant: optional id, name of at most 200 characters, one identifier with its
 * type plus a list of further identifiers, an email checked by the Email attribute, and a phone.
 */
using Melsano.DataAnnotations;
using Melsano.Signer.Api.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.Validation;

namespace Melsano.Signer.Api.Users
{

    public class ParticipantUserModel : IUserWithIdentifiers, IUserBasicInformation
    {

        public Guid? Id { get; set; }

        [MaxLength(200)]
        public string Name { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        public string Identifier { get; set; }

        public List<UserIdentifierModel> Identifiers { get; set; }

        [Email]
        public string Email { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// The creating subscription is marked SwaggerExclude.
        /// </summary>
        [SwaggerExclude]
        public Guid? CreatedBySubscriptionId { get; set; }

    }

}
