using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.SecurityHeaders.Headers;

/// <summary>
/// A directive with a list of sources, emitted only when it has sources of its own. Each method appends one
/// source and returns this for chaining, like <see cref="CspGeneralSourcesBuilder"/>.
/// </summary>
public class CspDirectiveBuilder : CspDirectiveBuilderBase
{
    internal const string NoneSource = "'none'";
    internal const string UnsafeInlineSource = "'unsafe-inline'";
    /// <summary>
    /// The nonce placeholder is replaced by the request's nonce when the header is written.
    /// </summary>
    internal const string NonceSource = "'nonce-" + Constants.CspNoncePlaceholder + "'";

    internal List<string> Sources { get; set; } = new List<string>();

    public CspDirectiveBuilder(string directive) : base(directive)
    {
    }

    internal override bool HasValue => Sources.Any();

    internal override string Build(List<string> generalSources)
        => Sources.Any() ? $"{Directive} {string.Join(" ", Sources.Distinct())}" : string.Empty;

    private CspDirectiveBuilder add(string source)
    {
        // 'none' only stands alone: it gives way to any other source.
        Sources.Remove(NoneSource);
        Sources.Add(source);
        return this;
    }

    /// <summary>
    /// Replaces every source added so far.
    /// </summary>
    public CspDirectiveBuilder None()
    {
        Sources = new List<string> { NoneSource };
        return this;
    }

    public CspDirectiveBuilder Self() => add("'self'");

    public CspDirectiveBuilder Blob() => add("blob:");

    public CspDirectiveBuilder Data() => add("data:");

    public CspDirectiveBuilder OverHttps() => add("https:");

    public CspDirectiveBuilder UnsafeInline() => add(UnsafeInlineSource);

    public CspDirectiveBuilder UnsafeHashes() => add("'unsafe-hashes'");

    public CspDirectiveBuilder UnsafeEval() => add("'unsafe-eval'");

    public CspDirectiveBuilder WasmUnsafeEval() => add("'wasm-unsafe-eval'");

    public CspDirectiveBuilder StrictDynamic() => add("'strict-dynamic'");

    public CspDirectiveBuilder WithNonce() => add(NonceSource);

    /// <summary>
    /// The hash is the base64 SHA-256 of the inline script or style.
    /// </summary>
    public CspDirectiveBuilder WithHash256(string hash) => add($"'sha256-{hash}'");

    public CspDirectiveBuilder From(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            throw new ArgumentException("Uri may not be null or empty", nameof(uri));
        }
        return add(uri);
    }

    public CspDirectiveBuilder From(IEnumerable<string> uris)
    {
        if (uris == null)
        {
            throw new ArgumentException("Uris may not be null or empty", nameof(uris));
        }
        foreach (var uri in uris)
        {
            From(uri);
        }
        return this;
    }
}
