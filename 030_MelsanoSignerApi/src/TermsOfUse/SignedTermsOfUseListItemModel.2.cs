/*
 * Row of a signed terms-of-use listing: who signed which version, when, whether electronically,
 * plus identifiers and a file name.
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

		public string EmailAddress { get; set; }

		public string Identifier { get; set; }

		/// <summary>
		/// Nullable, so a record may carry no identifier type.
		/// </summary>
		public IdentifierTypes? IdentifierType { get; set; }

		public List<UserIdentifierModel> Identifiers { get; set; }

		public int VersionId { get; set; }

		public DateTimeOffset SignatureDate { get; set; }

        public bool IsElectronic { get; set; }

		public List<int> OtherSignedVersions { get; set; }

        public string FileName { get; set; }
    }

}
