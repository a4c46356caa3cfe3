/*
 * Creates an organization; the name is required, the identifier optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Organizations
{
	public class OrganizationPostRequest
	{
		[Required]
		public string Name { get; set; }
		public string Identifier { get; set; }
	}
}
