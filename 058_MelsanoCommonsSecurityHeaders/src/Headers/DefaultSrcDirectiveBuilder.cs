/*
 * Builds default-src from the general sources followed by its own, deduplicated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class DefaultSrcDirectiveBuilder : CspDirectiveBuilder
{
    public DefaultSrcDirectiveBuilder() : base("default-src")
    {
    }

    internal override string Build(List<string> generalSources)
    {
        // Any general source is enough to emit the directive even with no own sources: general
        // 'self' gives "default-src 'self'". With no general sources, the base builder decides.
        if (generalSources.Any())
        {
            return $"{Directive} {string.Join(" ", generalSources.Concat(Sources).Distinct())}";
        }
        return base.Build(generalSources);
    }
}
