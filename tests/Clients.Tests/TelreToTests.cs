/*
 * Tests the document-key and liveness parts of the client against a local TelreToServer. Both are
 * resolved from a provider built by AddTelreTo bound to an in-memory TelreTo section. Document
 * keys are allocated with metadata and looked up again. A liveness session runs through start, the
 * user's page visit, and completion with the ticket from the redirect.
 */
using System.Collections.Specialized;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class TelreToTests
{
    private static ServiceProvider provider(TelreToServer server)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["TelreTo:Endpoint"] = server.Url,
            ["TelreTo:ApiKey"] = "key",
        }).Build();
        var services = new ServiceCollection();
        services.AddTelreTo().Configure(configuration.GetSection("TelreTo"));
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task DocumentKeys_AllocatedKeyIsFoundWithItsProvisionalMetadata()
    {
        using var server = new TelreToServer("key");
        var telreTo = provider(server).GetRequiredService<ITelreToService>();

        var key = await telreTo.AllocateDocumentKeyAsync(new NameValueCollection { ["order"] = "42" });
        // The formatted key is lower-cased before the lookup, yet it is still found. FormattedKey
        // comes back in its original form.
        var found = await telreTo.FindDocumentKeyAsync(key.FormattedKey.ToLowerInvariant());
        Assert.True(found.Found);
        Assert.False(found.HasDocument);
        Assert.Equal(key.FormattedKey, found.FormattedKey);
        // The metadata given at allocation is returned as provisional metadata while no document
        // is attached.
        Assert.Equal("42", found.ProvisionalMetadata["order"]);

        // A well-formed key that was never allocated gives Found false instead of throwing.
        Assert.False((await telreTo.FindDocumentKeyAsync("AAAA-AAAA-AAAA-AAAA")).Found);
    }

    /// <summary>
    /// The liveness flow the sites run: start a session, the user visits its page and comes back with a
    /// ticket, the site completes with the ticket (once) and reads the session's details as its own type. The stand-in can't capture a face: liveness fails.
    /// </summary>
    [Fact]
    public async Task LivenessSession_CompletesOnceWithTheReturnedTicket()
    {
        using var server = new TelreToServer("key");
        var bio = provider(server).GetRequiredService<IRestBioService>();

        var session = await bio.StartLivenessSessionAsync(new StartLivenessSessionRequest { ReturnUrl = "https://site.test/back" });
        // Before the user's visit, the status has no outcome yet: Success is null, not false.
        Assert.Null((await bio.GetLivenessSessionStatusAsync(session.SessionId)).Success);

        // Redirects are not followed, so the Location header of the session page can be read
        // directly. It points back to ReturnUrl with the ticket in its query.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var back = (await browser.GetAsync(session.SessionUrl)).Headers.Location!;
        var ticket = System.Web.HttpUtility.ParseQueryString(back.Query)["ticket"]!;

        var result = await bio.CompleteLivenessSessionAsync(ticket);
        // Completing with the ticket resolves it to the session started above.
        Assert.Equal(session.SessionId, result.SessionId);
        Assert.False(result.Success);
        Assert.Equal(BioLivenessFailures.FaceLivenessFailed, result.Failure);

        var details = Assert.IsType<BioLivenessSessionModel>(await bio.GetSessionDetailsAsync(session.SessionId));
        Assert.Equal(BioLivenessFailures.FaceLivenessFailed, details.Failure);

        // The first completion spends the ticket, so a second call with it is refused as
        // BioSessionNotFound.
        var again = await Assert.ThrowsAsync<TelreToExceptionV2>(() => bio.CompleteLivenessSessionAsync(ticket));
        Assert.Equal(ErrorCodesV2.BioSessionNotFound, again.ErrorCode);
    }
}
