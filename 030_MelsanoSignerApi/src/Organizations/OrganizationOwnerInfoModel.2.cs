/*
 * Owner summary of an organization: its id and name.
 */
using System;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationOwnerInfoModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}
}
