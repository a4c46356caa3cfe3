/*
 * Organization creation input; Name is Required, Identifier is optional.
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
