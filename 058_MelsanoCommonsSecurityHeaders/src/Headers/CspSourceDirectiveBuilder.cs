/*
 * Builds a CSP source directive by merging the shared general sources with this directive's own
 * list. Nonce and hash entries are dropped when the unsafe-inline source is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class CspSourceDirectiveBuilder : CspDirectiveBuilder
{
    /// <summary>
    /// Matches a whole quoted token such as 'sha384-Ab/c+d=='. The body is letters, digits,
    /// underscore, '/' or '+', followed by up to two '=' pads.
    /// </summary>
    private static readonly Regex HashPattern = new Regex("^'sha(256|384|512)-[\\d\\w\\/\\+]+={0,2}'$", RegexOptions.Compiled);

    public CspSourceDirectiveBuilder(string directive) : base(directive)
    {
    }

    internal override string Build(List<string> generalSources)
    {
        // With no own sources, the general list is not used here and the base builder decides the
        // output.
        if (Sources.Any())
        {
            // General sources come first; Distinct keeps each token's first position, so
            // duplicates across both lists collapse into one.
            List<string> allSources = generalSources.Concat(Sources).Distinct().ToList();
            // Remove nonces and hashes if unsafe-inline source is present
            if (allSources.Contains(UnsafeInlineSource))
            {
                allSources.Remove(NonceSource);
                allSources.RemoveAll(x => HashPattern.IsMatch(x));
            }
            return $"{Directive} {string.Join(" ", allSources)}";
        }
        return base.Build(generalSources);
    }
}
