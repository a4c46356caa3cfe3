/*
 * Recipient data implementing the same user interfaces as ParticipantUserModel but without
 * validation attributes, so Name length and email format are not checked here.
 */
using System;
using System.Collections.Generic;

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
