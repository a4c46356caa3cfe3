/*
 * Base for CSP directive builders. It holds the directive name, which CspBuilder uses as its key,
 * and subclasses report whether they are set and render their text from the general sources.
 */
using System.Collections.Generic;

namespace Melsano.Commons.SecurityHeaders.Headers;

public abstract class CspDirectiveBuilderBase
{
    internal string Directive { get; }
    
    internal abstract bool HasValue { get; }

    public CspDirectiveBuilderBase(string directive)
    {
        Directive = directive;
    }

    internal abstract string Build(List<string> generalSources);
}
