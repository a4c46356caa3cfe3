using System.Security.Cryptography;
using Melsano.TelreTo.Api;
using Hangfire;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Timestamping: an RFC 3161 request posted to the site's /tsp endpoint always gets an RFC 3161
/// reply. The default tier is served by one provider that does not answer here (no upstream
/// authority on these machines): the reply is a rejection saying no timestamp was had; a tier the
/// site does not know is refused. The configured tier and provider are listed, and a provider test is
/// logged as a failed call. The history cleanup job removes requests past the retention period.
/// </summary>
public class TimestampJobTests : TelreToHostTests
{
    protected override string[] Settings => ["--Timestamp:Tiers:0:Name=Default", "--Timestamp:Providers:0:Name=Local", "--Timestamp:Providers:0:Url=http://127.0.0.1:9/tsp", "--Timestamp:MaxTryCount=1", "--Timestamp:HistoryCleanupEnabled=true"];

    [Fact]
    public async Task Rfc3161_request_gets_a_rejection_reply_when_no_timestamp_can_be_had()
    {
        var noProvider = await issueAsync(null);
        var unknownTier = await issueAsync("Nowhere");

        Assert.Equal(2, noProvider.Status); // rejection
        Assert.Null(noProvider.TimeStampToken);
        Assert.Equal("Could not get timestamp", noProvider.GetStatusString());
        Assert.Equal(2, unknownTier.Status);
        Assert.StartsWith("TimestampTierNotFound", unknownTier.GetStatusString());
    }

    [Fact]
    public async Task A_failed_request_is_listed_for_its_subscription_with_its_provider_call()
    {
        await issueAsync(null);
        using var scope = host.Services.CreateScope();
        var requests = controller<TimestampRequestsController>(scope);

        var listed = Assert.Single((await requests.List(new() { Limit = 10 })).Items);
        var request = await requests.Get(listed.Id);

        Assert.False(request.Success);
        Assert.Equal(subscription.Id, request.SubscriptionId);
        Assert.Equal("Default", request.Tier.Name);
        var call = Assert.Single(request.ProviderCalls);
        Assert.False(call.Success);
        Assert.Equal("Local", call.Provider.Name);
        Assert.Null(request.TimestampDownloadLink); // no timestamp to download
    }

    [Fact]
    public async Task Configured_tier_and_provider_are_listed_and_a_provider_test_is_logged_as_its_call()
    {
        using var scope = host.Services.CreateScope();
        var tiers = controller<TimestampTierController>(scope);
        var providers = controller<TimestampProviderController>(scope, rootRole: RootRoles.Admin);

        Assert.Equal("Default", Assert.Single(await tiers.ListEnabledTiers()).Name);
        var provider = Assert.Single(providers.List());
        Assert.Equal("Local", provider.Name);
        // the test request goes to the provider, which does not answer here; the call is logged
        await Assert.ThrowsAsync<Melsano.Pki.TimestampException>(() => providers.Test(provider.Id));
        var call = Assert.Single((await providers.ListCalls(provider.Id, new() { Limit = 10 })).Items);
        Assert.False(call.Success);
    }

    [Fact]
    public async Task History_cleanup_removes_requests_older_than_the_retention_period()
    {
        await issueAsync(null);
        await issueAsync(null);
        var old = await dbAsync(db => db.TimestampRequests.Select(r => r.Id).FirstAsync());
        await dbAsync(db => db.TimestampRequests.Where(r => r.Id == old).ExecuteUpdateAsync(s => s.SetProperty(r => r.DateUtc, DateTime.UtcNow.AddDays(-91))));

        using (var scope = host.Services.CreateScope())
            await ActivatorUtilities.CreateInstance<CleanupTimestampRequestsJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        Assert.DoesNotContain(old, await dbAsync(db => db.TimestampRequests.Select(r => r.Id).ToListAsync()));
        Assert.Equal(1, await dbAsync(db => db.TimestampRequests.CountAsync()));
    }

    private async Task<TimeStampResponse> issueAsync(string? tier)
    {
        var request = new TimeStampRequestGenerator().Generate(TspAlgorithms.Sha256, SHA256.HashData("document"u8), BigInteger.ValueOf(42));
        using var scope = host.Services.CreateScope();
        var tsp = controller<TimestampController>(scope);
        tsp.ControllerContext.HttpContext.Request.Body = new MemoryStream(request.GetEncoded());
        var reply = Assert.IsType<FileContentResult>(await tsp.IssueTsp(tier));
        Assert.Equal("application/timestamp-reply", reply.ContentType);
        return new TimeStampResponse(reply.FileContents);
    }
}
