/*
 * Adds detail to a signed terms-of-use list item: IP, authentication types, certificate, preview
 * location and history.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.TermsOfUse
{
	public class SignedTermsOfUseDetailsModel : SignedTermsOfUseListItemModel
	{
		public DateTimeOffset VersionCreationDate { get; set; }

		public string IpAddress { get; set; }

		public List<AuthenticationTypes> AuthenticationTypes { get; set; }

		public SignedTermsOfUseCertificateModel Certificate { get; set; }

		public string PreviewLocation { get; set; }

		/// <summary>
		/// History entries use the list item type, so they lack these detail fields.
		/// </summary>
		public List<SignedTermsOfUseListItemModel> History { get; set; }
	}
}
