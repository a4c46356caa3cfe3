/*
 * General settings: whether pending documents hide their download option, and participant titles.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationGeneralSettingsModel
	{
		public bool HideDownloadOptionForPendingDocuments { get; set; }
		public List<string> ParticipantTitles { get; set; }
	}
}
