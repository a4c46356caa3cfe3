/*
 * Holds one builder per CSP directive, plus a shared general-sources builder, for code or
 * configuration to fill in. ContentSecurityPolicyHeader.Build walks Directives into a CspBuilder
 * and passes GeneralSrc.Sources to each directive's Build. A non-blank CustomValue bypasses all of
 * that and is emitted as given.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class ContentSecurityPolicyOptions : IHeaderOptions
{
    /// <summary>
    /// Internal, so only this assembly sets it, for example the configuration post-configurator
    /// from a "Value" setting.
    /// </summary>
    internal string CustomValue { get; set; }

    public bool ReportOnly { get; set; }

    /// <summary>
    /// These sources are not a directive of their own; the list is handed to every directive's
    /// Build call.
    /// </summary>
    public CspGeneralSourcesBuilder GeneralSrc { get; init; } = new();

    public CspDirectiveBuilder BaseUri { get; init; } = new("base-uri");

    public CspSourceDirectiveBuilder ChildSrc { get; init; } = new("child-src");

    public CspSourceDirectiveBuilder ConnectSrc { get; init; } = new("connect-src");

    public DefaultSrcDirectiveBuilder DefaultSrc { get; init; } = new();

    public CspSourceDirectiveBuilder FontSrc { get; init; } = new("font-src");

    public CspDirectiveBuilder FormAction { get; init; } = new("form-action");
    
    public CspDirectiveBuilder FrameAncestors { get; init; } =  new("frame-ancestors");

    public CspSourceDirectiveBuilder FrameSrc { get; init; } = new("frame-src");

    public CspSourceDirectiveBuilder ImgSrc { get; init; } = new("img-src");

    public CspSourceDirectiveBuilder ManifestSrc { get; init; } = new("manifest-src");

    public CspSourceDirectiveBuilder MediaSrc { get; init; } = new("media-src");

    public CspSourceDirectiveBuilder ObjectSrc { get; init; } = new("object-src");

    public SandboxDirectiveBuilder Sandbox { get; init; } = new();

    public CspSourceDirectiveBuilder ScriptSrc { get; init; } = new("script-src");

    public CspSourceDirectiveBuilder ScriptSrcAttr { get; init; } = new("script-src-attr");

    public CspSourceDirectiveBuilder ScriptSrcElem { get; init; } = new("script-src-elem");

    public CspSourceDirectiveBuilder StyleSrc { get; init; } = new("style-src");

    public CspSourceDirectiveBuilder StyleSrcAttr { get; init; } = new("style-src-attr");

    public CspSourceDirectiveBuilder StyleSrcElem { get; init; } = new("style-src-elem");

    public CspWithoutValueDirectiveBuilder UpgradeInsecureRequests { get; init; } = new("upgrade-insecure-requests");
    
    public CspSourceDirectiveBuilder WorkerSrc { get; init; } = new("worker-src");

    /// <summary>
    /// A new list is built on each read, so adding to or removing from it changes nothing. Because
    /// CspBuilder keys directives by name, two entries with the same directive name would keep only
    /// the later one.
    /// </summary>
    internal List<CspDirectiveBuilderBase> Directives

        => [
            BaseUri,
            ChildSrc,
            ConnectSrc,
            DefaultSrc,
            FontSrc,
            FormAction,
            FrameAncestors,
            FrameSrc,
            ImgSrc,
            ManifestSrc,
            MediaSrc,
            ObjectSrc,
            Sandbox,
            ScriptSrc,
            ScriptSrcAttr,
            ScriptSrcElem,
            StyleSrc,
            StyleSrcAttr,
            StyleSrcElem,
            UpgradeInsecureRequests,
            WorkerSrc
        ];

    /// <summary>
    /// True when any directive reports a value or any general source exists. CustomValue and
    /// ReportOnly are not checked, so an options object holding only a custom string reports false
    /// here.
    /// </summary>
    public bool HasValue 
        => Directives.Any(d => d.HasValue)
        || GeneralSrc.Sources.Any();
}
