/*
 * Lets a request carry a clickwrap consent model for callers to read or replace.
 */
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api.Clickwrap
{
    public interface IClickwrapConsentRequest
    {
        ClickwrapConsentModel Consent { get; set; }
    }
}
