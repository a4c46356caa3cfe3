using Melsano.Signer.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;

namespace Melsano.Signer.Site.Authorization;

/// <summary>
/// Binds a web api endpoint to the policy named for the permission (on the root subscription when
/// onRoot), as the engine registers them.
/// </summary>
public class RequirePermissionAttribute : AuthorizeAttribute
{
	public RequirePermissionAttribute(Permissions permission, bool onRoot = false)
		: base(Policies.FormatPolicyName(permission, onRoot))
	{
	}
}
