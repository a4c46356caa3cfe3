/*
 * OpenIddict application entity with Guid keys, extended with a link to an Application, a required
 * contact email and comments, and an optional registration certificate thumbprint of at most 44
 * characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using OpenIddict.EntityFrameworkCore.Models;

namespace Melsano.Psc.Site.Entities
{
	public class PscApplication : OpenIddictEntityFrameworkCoreApplication<Guid, PscAuthorization, PscToken>
	{
		public Guid ApplicationId { get; set; }

		public Application Application { get; set; }

		[Required]
		[MaxLength(200)]
		public string EmailAddress { get; set; }

		[Required]
		[MaxLength(1024)]
		public string Comments { get; set; }

		[MaxLength(44)]
		public string RegistrationCertificateThumbprint { get; set; }
	}
}
