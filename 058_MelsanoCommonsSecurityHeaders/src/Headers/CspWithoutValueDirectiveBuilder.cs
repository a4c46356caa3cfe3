/*
 * Emits the bare directive name with no sources when enabled, and an empty string otherwise.
 * General sources are ignored, and HasValue mirrors the Enabled flag.
 */
using System.Collections.Generic;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class CspWithoutValueDirectiveBuilder : CspDirectiveBuilderBase
{
    public CspWithoutValueDirectiveBuilder(string directive) : base(directive)
    {
    }

    internal bool Enabled { get; set; }

    internal override bool HasValue => Enabled;

    internal override string Build(List<string> generalSources)
    {
        return Enabled ? Directive : string.Empty;
    }

    public void Enable()
    {
        Enabled = true;
    }

    public void Disable()
    {
        Enabled = false;
    }
}
