/*
 * Adds a Role marked SwaggerExclude and an access profile to participant user data.
 */
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationUserPostRequest : ParticipantUserModel
	{
		[SwaggerExclude]
		public string Role { get; set; }
		public AccessProfileModel AccessProfile { get; set; }
	}
}
