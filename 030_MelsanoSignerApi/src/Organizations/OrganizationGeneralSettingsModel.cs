/*
 * General organization settings; only HideDownloadOptionForPendingDocuments is a plain bool, the
 * other flags are nullable, and ParticipantTitles is a string list.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationGeneralSettingsModel
	{
		public bool HideDownloadOptionForPendingDocuments { get; set; }
		public bool? ShowSignerIdentifier { get; set; }
		public List<string> ParticipantTitles { get; set; }
		public bool? CentralizedLinkRequiresDigitalSignature { get; set; }
		public bool? CentralizedLinkAllowsRefusal { get; set; }
	}
}
