/*
 * Describes an organization user with a nullable id, names, email, identifier and identifiers, an
 * access profile, and four SwaggerExclude members: role, parent id, name warning and edit flags.
 * AccessProfileModel holds three role booleans plus a SwaggerExclude list of parent role strings.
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
		public string SocialName { get; set; }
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

	public class AccessProfileModel
	{
		public bool Administrator { get; set; }
		public bool Manager { get; set; }
		public bool Operator { get; set; }
		[SwaggerExclude]
		public List<string> ParentRoles { get; set; }
	}
}
