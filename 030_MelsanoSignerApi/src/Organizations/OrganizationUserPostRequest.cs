/*
 * Adds to ParticipantUserModel a SwaggerExclude role string and an AccessProfileModel for the
 * organization user being posted.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.Attributes;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationUserPostRequest : ParticipantUserModel
	{
		[SwaggerExclude]
		public string Role { get; set; }
		public AccessProfileModel AccessProfile { get; set; }
	}
}
