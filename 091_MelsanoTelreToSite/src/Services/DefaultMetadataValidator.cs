/*
 * Accepts every metadata collection unchanged, returning true with a null failure reason.
 */
using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services
{
    public class DefaultMetadataValidator : IMetadataValidator
    {
        public bool Validate(NameValueCollection metadata, out string failReason)
        {
            failReason = null;
            return true;
        }
    }
}
