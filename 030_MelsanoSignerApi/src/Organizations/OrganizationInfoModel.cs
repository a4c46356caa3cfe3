/*
 * Basic organization data: id, name, identifier and owner info; the base of
 * OrganizationDetailsModel.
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
