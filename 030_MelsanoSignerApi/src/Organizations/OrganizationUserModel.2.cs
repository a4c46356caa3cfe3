/*
 * Describes an organization user: optional id, name, email, an identifier plus a list of
 * identifier models, and an access profile. Role, parent id, the name-warning flag and the edit
 * flag are marked SwaggerExclude.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationUserModel
	{
		public Guid? Id { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public string Identifier { get; set; }
		public IEnumerable<UserIdentifierModel> Identifiers { get; set; }

		[SwaggerExclude]
		public string Role { get; set; }
		[SwaggerExclude]
		public Guid? ParentId { get; set; }
		public AccessProfileModel AccessProfile { get; set; }

		[SwaggerExclude]
		public bool ShowNameWarning { get; set; }
		[SwaggerExclude]
		public bool AllowEdit { get; set; }
	}
}
