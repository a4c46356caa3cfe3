/*
 * Computes the headers to set and to remove for one request's HttpContext.
 */
using Microsoft.AspNetCore.Http;

namespace Melsano.Commons.SecurityHeaders.Services;

public interface ICustomHeadersProvider
{
    CustomHeadersResult GetCustomHeaders(HttpContext context);
}
