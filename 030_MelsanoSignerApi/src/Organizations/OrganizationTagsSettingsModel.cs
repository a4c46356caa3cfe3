/*
 * Tag settings: a list of tag labels and two flags about requiring tags.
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
