/*
 * OpenIddict authorization entity that also records the certificate it grants use of, an optional
 * user, the certificate authorization session, the authorized identifier with its type, and the
 * access-token lifetime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using OpenIddict.EntityFrameworkCore.Models;

namespace Melsano.Psc.Site.Entities
{
	public class PscAuthorization : OpenIddictEntityFrameworkCoreAuthorization<Guid, PscApplication, PscToken>
	{
		[NotMapped]
		public List<string> ScopeList => JsonConvert.DeserializeObject<List<string>>(Scopes);

		public Guid? UserId { get; set; }
		public User User { get; set; }

		public Guid CertificateId { get; set; }
		public Certificate Certificate { get; set; }

		[Required]
		[MaxLength(80)]
		public string CertificateAuthorizationSession { get; set; }

		[NotMapped]
		public IdentifierTypes AuthorizedIdentifierType { get; set; }

		/// <summary>
		/// The identifier type enum is not mapped; it is stored through this code of at most four
		/// characters, and setting the code updates the enum.
		/// </summary>
		[Required]
		[MaxLength(4)]
		public string CertificateIdentifierTypeCode
		{
			get => EnumEncoding.GetCode(AuthorizedIdentifierType);
			set => AuthorizedIdentifierType = EnumEncoding.GetValue<IdentifierTypes>(value);
		}

		[Required]
		[MaxLength(32)]
		public string AuthorizedIdentifier { get; set; }

		[Required]
		public int AccessTokenLifetime { get; set; }
	}
}
