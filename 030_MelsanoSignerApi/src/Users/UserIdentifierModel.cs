/*
 * One user identifier: its type, value, optional id and grant flag.
 */
using System;

namespace Melsano.Signer.Api.Users
{
    public class UserIdentifierModel
    {
        public Guid? Id { get; set; }

        public bool IsGrant { get; set; }

        public IdentifierTypes Type { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// All four members are value types or strings, so the copy shares nothing mutable with the
        /// original.
        /// </summary>
        public UserIdentifierModel Clone()
        {
            return new UserIdentifierModel()
            {
                Id = Id,
                Type = Type,
                Value = Value,
                IsGrant = IsGrant,
            };
        }
    }
}
