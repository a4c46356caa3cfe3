/*
 * Base for fixed-value headers: Apply stores GetValue() in result.SetHeaders under the Header
 * name.
 */
namespace Melsano.Commons.SecurityHeaders.Headers;

internal abstract class SetHeaderPolicy : IHeaderPolicy
{
    public abstract string Header { get; }

    protected abstract string GetValue();

    public virtual void Apply(CustomHeadersResult result)
    {
        result.SetHeaders[Header] = GetValue();
    }
}
