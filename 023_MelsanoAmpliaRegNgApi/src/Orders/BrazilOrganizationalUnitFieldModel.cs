/*
 * One typed organizational unit field whose value is capped at 200 characters; a null value passes
 * MaxLength.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class BrazilOrganizationalUnitFieldModel
	{
		public BrazilOrganizationalUnitFieldTypes Type { get; set; }

		[MaxLength(200)]
		public string Value { get; set; }
	}
}
