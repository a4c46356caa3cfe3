/*
 * Chooses the name of the header policy set for an HttpContext.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Services;

public interface IHeaderPolicySetSelector
{
    string GetPolicySetName(HttpContext context);
}
