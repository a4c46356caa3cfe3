/*
 * Owner of an organization: id, name and social name.
 */
using System;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationOwnerInfoModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string SocialName { get; set; }
	}
}
