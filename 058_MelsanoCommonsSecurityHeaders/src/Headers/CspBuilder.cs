/*
 * Collects directive builders keyed by directive name and joins their rendered text into one
 * policy string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

internal class CspBuilder
{
    private static readonly string directiveSeparator = "; ";

    private readonly Dictionary<string, CspDirectiveBuilderBase> directives = new();

    internal T AddDirective<T>(T directive)
        where T : CspDirectiveBuilderBase
    {
        // Adding a second directive with the same name replaces the first instead of adding a
        // duplicate.
        directives[directive.Directive] = directive;
        return directive;
    }

    internal string Build(List<string> generalSources)
    {
        // Dropping empty results keeps stray separators out. For example, "default-src 'self'" and
        // "" join to just "default-src 'self'".
        var directives = this.directives.Values.Select(x => x.Build(generalSources)).Where(x => !string.IsNullOrEmpty(x));
        return string.Join(directiveSeparator, directives);
    }
}
