/*
 * Fluent builder that appends CSP source expressions to Sources, with each method returning the
 * same instance so calls can be chained. The list is later passed to every directive's Build.
 * Entries are added in call order, and nothing removes duplicates, so calling Self() twice stores
 * "'self'" twice.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Commons.SecurityHeaders.Headers;

public class CspGeneralSourcesBuilder
{
    /// <summary>
    /// Settable so that configuration can swap in a whole new list when replacing the sources.
    /// </summary>
    internal List<string> Sources { get; set; } = new List<string>();

    public CspGeneralSourcesBuilder Self()
    {
        Sources.Add("'self'");
        return this;
    }

    [Obsolete("Use From(\"ws://realtime.example\") to allow communication only for specific hostnames")]
    public CspGeneralSourcesBuilder Ws(string uri)
    {
        Sources.Add("ws:");
        return this;
    }

    public CspGeneralSourcesBuilder Blob()
    {
        Sources.Add("blob:");
        return this;
    }

    public CspGeneralSourcesBuilder Data()
    {
        Sources.Add("data:");
        return this;
    }

    /// <summary>
    /// Null, empty or whitespace-only values throw ArgumentException; any other value is stored
    /// exactly as passed, with no trimming or format check.
    /// </summary>
    public CspGeneralSourcesBuilder From(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            throw new ArgumentException("Uri may not be null or empty", nameof(uri));
        }

        Sources.Add(uri);
        return this;
    }

    public CspGeneralSourcesBuilder From(IEnumerable<string> uris)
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

    public CspGeneralSourcesBuilder OverHttps()
    {
        Sources.Add("https:");
        return this;
    }

    public CspGeneralSourcesBuilder UnsafeInline()
    {
        Sources.Add("'unsafe-inline'");
        return this;
    }

    public CspGeneralSourcesBuilder UnsafeHashes()
    {
        Sources.Add("'unsafe-hashes'");
        return this;
    }

    public CspGeneralSourcesBuilder UnsafeEval()
    {
        Sources.Add("'unsafe-eval'");
        return this;
    }

    public CspGeneralSourcesBuilder WasmUnsafeEval()
    {
        Sources.Add("'wasm-unsafe-eval'");
        return this;
    }

    public CspGeneralSourcesBuilder StrictDynamic()
    {
        Sources.Add("'strict-dynamic'");
        return this;
    }
}
