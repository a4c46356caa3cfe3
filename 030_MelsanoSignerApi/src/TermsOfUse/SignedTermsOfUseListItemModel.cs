/*
 * Describes one row of a signed terms-of-use listing: who signed, which version and when, whether
 * the signature was electronic, and which other versions the same signer signed.
 */
using Melsano.Signer.Api.Users;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.TermsOfUse
{
    public class SignedTermsOfUseListItemModel
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string UserSocialName { get; set; }
        public string EmailAddress { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// This is nullable, so a row can have no identifier type even when Identifier holds a
        /// value.
        /// </summary>
        public IdentifierTypes? IdentifierType { get; set; }

        public List<UserIdentifierModel> Identifiers { get; set; }

        public int VersionId { get; set; }
        public DateTimeOffset SignatureDate { get; set; }

        public bool IsElectronic { get; set; }

        /// <summary>
        /// These are int version ids, the same type as VersionId.
        /// </summary>
        public List<int> OtherSignedVersions { get; set; }
        public string FileName { get; set; }
    }
}
