/*
 * Describes a recipient with the same members as the participant model, but without length or
 * email validation attributes and without the creating subscription.
 */
using Melsano.Signer.Api.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{

    public class RecipientUserModel : IUserWithIdentifiers, IUserBasicInformation
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public IdentifierTypes? IdentifierType { get; set; }

        public string Identifier { get; set; }

        public List<UserIdentifierModel> Identifiers { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

    }

}
