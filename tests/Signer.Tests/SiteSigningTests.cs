/*
 * Exercises two parts of the signing site. The first test covers the client-credentials token
 * cache of CscClientAuthenticator. It runs against an HttpListener on a free loopback port that
 * answers every POST with a freshly numbered bearer token. The second test covers
 * CancelTelrivikSessionsJob. It runs over a newly migrated database and the Telrivik local proxy
 * client, so afterwards both the stored session rows and the proxy's own session records can be
 * checked. Each test builds its own services and state.
 */
using System.Net;
using System.Text;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.LocalProxy;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services.Integrations.Telrivik;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Melsano.Signer.Site.Services.Csc;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Remote (CSC) signing rules, against a local listener standing in for the CSC provider; Telrivik session cancellation.
/// </summary>
public class SiteSigningTests
{
    [Fact]
    public async Task CscClientTokenIsAskedOnceAndReusedUntilNearItsExpiry()
    {
        // Binding port 0 lets the operating system choose a free loopback port. The probe is
        // stopped at once so that HttpListener can take that port for the test.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var requests = new List<string>();
        // The serving loop never ends on its own and its task is never awaited. Every request body
        // is recorded before the answer is sent, so the list shows exactly what the authenticator
        // posted.
        var serving = Task.Run(async () =>
        {
            while (true)
            {
                var context = await listener.GetContextAsync();
                requests.Add(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                // The token text carries the request count: the first request gets t1 and a second
                // would get t2. expires_in of 3600 seconds is one hour.
                var body = Encoding.UTF8.GetBytes("{\"access_token\":\"t" + requests.Count + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        // A real IHttpClientFactory from a bare service collection is used, so the authenticator
        // makes genuine HTTP calls to the listener.
        var authenticator = new CscClientAuthenticator(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(),
            Options.Create(new GeneralConfig()), NullLogger<CscClientAuthenticator>.Instance);
        var config = new CscServiceConfig { Endpoint = new Uri($"http://127.0.0.1:{port}/"), ClientId = "app", ClientSecret = "s3cret" };

        // Two calls are made with the same config. If the token is cached, only one request
        // reaches the listener.
        var first = await authenticator.GetClientTokenAsync(config);
        var second = await authenticator.GetClientTokenAsync(config);

        Assert.Equal("t1", first!.Token);
        // Assert.Same needs the very same instance, not just an equal value, which shows the
        // second call was answered from the cache.
        Assert.Same(first, second);
        // The token request is a form-encoded client_credentials grant with the id and secret in
        // the body. A single element in the list also shows that no second request was made.
        Assert.Equal(["grant_type=client_credentials&client_id=app&client_secret=s3cret"], requests);
        // ExpiresOn is counted from expires_in at the time of the call. 3600 seconds puts it
        // between 59 and 60 minutes from now, which leaves room for the time the test itself took.
        Assert.InRange(first.ExpiresOn - DateTimeOffset.Now, TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(60));
    }

    [Fact]
    public async Task CancelTelrivikSessionsJobCancelsTheDocumentsActiveSessionsButTheExcludedOne()
    {
        // EnsureDeleted followed by Migrate gives an empty database with the current schema. The
        // setup context is disposed before the services open their own contexts.
        using (var setup = SiteDatabaseTests.NewContext("signer_telrivik_cancel"))
        {
            setup.Database.EnsureDeleted();
            setup.Database.Migrate();
        }
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IExecutionLocator, ExecutionLocator>();
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        // The local proxy is registered with in-memory Telrivik settings and the in-memory storage
        // from TelrivikLocalProxyTests. Sessions started here can therefore be read back later
        // through GetSessionDataAsync.
        services.AddTelrivikLocalProxy<TelrivikDataProtector, TelrivikLocalProxyTests.MemoryStorage>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Telrivik:TelrivikServerBaseUrl"] = "http://localhost/telrivik", ["Telrivik:TelrivikServerApiKey"] = "api-key", ["Telrivik:TelrivikServerClientId"] = "client", ["Telrivik:TelrivikServerClientSecret"] = "secret",
        }).Build().GetSection("Telrivik"));
        // Each scope gets a new context on the same database, so the job's writes are visible to
        // the separate check context later on.
        services.AddScoped<AppDbContext>(_ => SiteDatabaseTests.NewContext("signer_telrivik_cancel"));
        services.AddScoped<SignerTelrivikSessionRepository>().AddScoped<TelrivikSessionCancellationService>();
        services.Configure<TelrivikConfig>(c => c.Enabled = true);
        using var sp = services.BuildServiceProvider();
        using var scope = sp.CreateScope();
        var client = scope.ServiceProvider.GetRequiredService<ITelrivikClient>();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var user = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        var doc = new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Opened, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedBy = user, Subscription = new Subscription { Name = "Org" },
        };
        // Starts a real proxy session for the document and wraps its code in a
        // SignerTelrivikSession for an approved signer at the given step. Both sessions share the
        // one user and one document.
        async Task<SignerTelrivikSession> session(int step)
        {
            var started = await client.StartSessionAsync(new TelrivikSessionData
            {
                Cpf = "12345678909", Name = "Ana", RedirectOnSuccessUrl = "http://localhost/done", RedirectOnErrorUrl = "http://localhost/error",
                Documents = [new TelrivikDocumentData { Id = doc.Id.ToString(), FileName = "contract.pdf", Description = "contract", File = TelrivikFile.FromBytes([1]) }],
            });
            var signer = new Melsano.Signer.Site.Entities.Signer { Id = Guid.NewGuid(), Step = step, Status = ActionStatus.Approved, User = user, Document = doc };
            return new SignerTelrivikSession(signer, user, started.Code);
        }
        var cancelled = await session(1);
        var kept = await session(2);
        // AddRange also adds the signers, the user, the document and its related rows, reached
        // through the navigation properties of the two sessions.
        db.AddRange(cancelled, kept);
        await db.SaveChangesAsync();

        // The job is built from the same scope, so it resolves the same client and services.
        // kept.FlowActionId is passed as the excluded action, so only the other active session of
        // the document should be cancelled.
        await ActivatorUtilities.CreateInstance<CancelTelrivikSessionsJob>(scope.ServiceProvider)
            .RunForDocumentAsync(doc.SubscriptionId, doc.Id, kept.FlowActionId, JobCancellationToken.Null);

        // A fresh context reads from the database instead of the entities already tracked by db.
        using var check = SiteDatabaseTests.NewContext("signer_telrivik_cancel");
        Assert.True(check.SignerTelrivikSessions.Single(s => s.Id == cancelled.Id).IsCancelled);
        Assert.True(check.SignerTelrivikSessions.Single(s => s.Id == kept.Id).IsActive);
        // Cancellation must also reach the proxy's own session record, not only the database row.
        Assert.True((await client.GetSessionDataAsync(cancelled.Code)).IsCancelled);
        Assert.False((await client.GetSessionDataAsync(kept.Code)).IsCancelled);
    }
}
