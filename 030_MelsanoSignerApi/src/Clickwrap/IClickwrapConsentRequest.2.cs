/*
 * Contract for requests that carry a clickwrap consent model, readable and settable.
 */
namespace Melsano.Signer.Api.Clickwrap
{
    public interface IClickwrapConsentRequest
    {
        ClickwrapConsentModel Consent { get; set; }
    }
}
