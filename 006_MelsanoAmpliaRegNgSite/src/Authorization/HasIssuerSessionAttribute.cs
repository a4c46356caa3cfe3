using Microsoft.AspNetCore.Authorization;

namespace Melsano.AmpliaRegNg.Site.Authorization;

/// <summary>
/// Applicant-side endpoints: the caller must carry a valid issuer session token, which binds the
/// request to one order (the order claim read by GetOrderId).
/// </summary>
public class HasIssuerSessionAttribute : AuthorizeAttribute
{
    public HasIssuerSessionAttribute() : base(AppPolicies.HasIssuerSession)
    {
    }
}
