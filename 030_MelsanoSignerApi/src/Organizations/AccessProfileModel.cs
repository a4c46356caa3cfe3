/*
 * Holds three role flags for an access profile, plus parent role names marked SwaggerExclude.
 */
using System.Collections.Generic;
using Melsano.Signer.Api.Attributes;

namespace Melsano.Signer.Api.Organizations
{
	public class AccessProfileModel
	{
		public bool Administrator { get; set; }
		public bool Manager { get; set; }
		public bool Operator { get; set; }

		[SwaggerExclude]
		public List<string> ParentRoles { get; set; }
	}
}
