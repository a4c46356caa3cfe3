/*
 * Contract for a policy that writes its changes into a CustomHeadersResult.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

public interface IHeaderPolicy
{
    void Apply(CustomHeadersResult result);
}
