/*
 * Validates, auto-fills and merges metadata held in NameValueCollection instances, and exposes an
 * optional client configuration object.
 */
using Microsoft.Extensions.Primitives;

using System.Collections.Specialized;

namespace Melsano.TelreTo.Site.Services
{
    public interface IMetadataHandler
    {
        object? ClientConfig { get; }

        bool Validate(NameValueCollection metadata, bool isFinal, out string? failReason);

        void AutoFill(NameValueCollection metadata);

        void Merge(NameValueCollection collection, NameValueCollection items);
    }
}
