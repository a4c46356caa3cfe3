/*
 * Tag settings: allowed labels and two flags requiring tags and registered labels.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationTagsSettingsModel
	{
		public List<string> TagLabels { get; set; }
		public bool RequireTagOnDocumentCreation { get; set; }
		public bool RequireRegisteredTagLabels { get; set; }
	}
}
