/*
 * Tests the security-headers middleware on an in-memory TestServer. startAsync builds a default
 * policy set in code (the strict preset plus a script nonce), layers configuration on top through
 * PostConfigure, and adds a named "Embeddable" set. One endpoint echoes the request's CSP nonce so
 * it can be compared with the response header. The other endpoint switches the request to the
 * named set.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Commons.SecurityHeaders;
using Melsano.Commons.SecurityHeaders.Configuration;

namespace Commons.Tests;

public class SecurityHeadersTests
{
    /// <summary>
    /// A site with the strict default set plus a script nonce, and a named "Embeddable" set chosen per request.
    /// </summary>
    private static async Task<TestServer> startAsync(Dictionary<string, string?>? settings = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration.AddInMemoryCollection(settings ?? new());
        // PostConfigure binds the "SecurityHeaders" section after the code-built options, so
        // settings add to the strict set rather than being replaced by it.
        builder.Services.AddSecurityHeaders(o => { o.Strict(); o.Csp.ScriptSrc.Self().WithNonce(); })
            .PostConfigure(builder.Configuration.GetSection("SecurityHeaders"));
        // The named set only sets X-Frame-Options, so a request that chooses it gets no
        // Content-Security-Policy header.
        builder.Services.Configure<HeaderPolicySetOptions>("Embeddable", o => o.XFrameOptions.SameOrigin());
        var app = builder.Build();
        app.UseSecurityHeaders();
        // Returning the nonce as the body lets the test compare it with the 'nonce-…' source in
        // the header of the same response.
        app.MapGet("/", (HttpContext ctx) => ctx.GetOrGenerateCspNonce());
        // Chooses the named set for this request only; "/" keeps the default set.
        app.MapGet("/embed", (HttpContext ctx) => { ctx.SetHeaderPolicySet("Embeddable"); return "ok"; });
        await app.StartAsync();
        return app.GetTestServer();
    }

    [Fact]
    public async Task Default_set_sends_strict_headers_and_the_request_nonce_in_the_csp()
    {
        using var server = await startAsync();
        var response = await server.CreateClient().GetAsync("/");
        var nonce = await response.Content.ReadAsStringAsync();

        Assert.Equal("DENY", response.Headers.GetValues("X-Frame-Options").Single());
        Assert.Equal("nosniff", response.Headers.GetValues("X-Content-Type-Options").Single());
        var csp = response.Headers.GetValues("Content-Security-Policy").Single();
        Assert.Contains("default-src 'none'", csp);
        Assert.Contains($"script-src 'self' 'nonce-{nonce}'", csp);
        Assert.False(string.IsNullOrEmpty(nonce));
    }

    [Fact]
    public async Task Named_set_chosen_by_the_request_replaces_the_default_one()
    {
        using var server = await startAsync();
        var response = await server.CreateClient().GetAsync("/embed");

        Assert.Equal("SAMEORIGIN", response.Headers.GetValues("X-Frame-Options").Single());
        // The named set replaces the default one entirely rather than merging with it, so the
        // default's CSP is absent.
        Assert.False(response.Headers.Contains("Content-Security-Policy"));
    }

    [Fact]
    public async Task Settings_add_to_the_policy_set_built_in_code()
    {
        using var server = await startAsync(new()
        {
            ["SecurityHeaders:Default:Csp:AddScriptSrc"] = "https://cdn.example, https://static.example",
            ["SecurityHeaders:Default:ReferrerPolicy"] = "same-origin",
        });
        var response = await server.CreateClient().GetAsync("/");
        var nonce = await response.Content.ReadAsStringAsync();

        // The comma-separated AddScriptSrc entries are appended in their given order after 'self'
        // and the nonce.
        Assert.Contains($"script-src 'self' 'nonce-{nonce}' https://cdn.example https://static.example", response.Headers.GetValues("Content-Security-Policy").Single());
        Assert.Equal("same-origin", response.Headers.GetValues("Referrer-Policy").Single());
    }
}
