/*
 * Basic organization identity: id, name, identifier text and owner summary.
 */
using System;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationInfoModel
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Identifier { get; set; }
		public OrganizationOwnerInfoModel Owner { get; set; }
	}
}
