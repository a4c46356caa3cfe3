/*
 * A list of organization info items with a separate total count.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationRecentResponse
	{
		public List<OrganizationInfoModel> Organizations { get; set; }
		public int Total { get; set; }
	}
}
