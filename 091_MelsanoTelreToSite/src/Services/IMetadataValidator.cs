/*
 * Contract for checking metadata, reporting a reason when validation fails.
 */
using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services
{
    public interface IMetadataValidator
    {
        bool Validate(NameValueCollection metadata, out string failReason);
    }
}
