/*
 * User record shaped for reports, where the root roles are excluded from mapping and are exposed
 * instead through an integer flag value.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Identifier = Melsano.Signer.Site.Entities.Identifier;

namespace Melsano.Signer.Site.Classes.Dto
{
    public sealed record UserReportDto : IUserDto
	{
		public Guid Id { get; set; }
		public string? Name { get; set; }
		public string? SocialName { get; set; }
		public string? EmailAddress { get; set; }
		public string? Identifier { get; set; }
		public IEnumerable<Identifier>? Identifiers { get; set; }
		public string? Phone { get; set; }
		public NotificationLanguage? NotificationLanguage { get; set; }

		[NotMapped]
		public IEnumerable<RootRoles>? RootRoles { get; set; }

		/// <summary>
		/// Reading packs RootRoles with ToFlags, and writing replaces RootRoles with the list that
		/// ToList expands from the integer, so the two views always agree.
		/// </summary>
		public int RootRoleFlags
		{
			get => RootRoles.ToFlags();
			set => RootRoles = value.ToList<RootRoles>();
		}
	}
}
