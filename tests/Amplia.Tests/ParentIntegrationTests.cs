using System.Net;
using Hangfire;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using StandIns;

namespace Amplia.Tests;

/// <summary>
/// The engine's subscription sync job as 044 registers it, with parent integration on: the site calls the parent
/// site's child-integration API with its GrantId client token (stubs/GrantIdServer grants it).
/// </summary>
public sealed class ParentIntegrationTests : AmpliaHostTests
{
    /// <summary>
    /// Parent ids shared by the seeded rows and ParentSite's answer: kept is in both, gone is only
    /// local, and added is only at the parent. They are static because the nested server reads
    /// them.
    /// </summary>
    private static readonly Guid kept = Guid.NewGuid(), gone = Guid.NewGuid(), added = Guid.NewGuid();
    private readonly GrantIdServer grantId = new("amplia", "secret", new());
    private readonly ParentSite parent = new();

    /// <summary>The parent site's child-integration API: its subscriptions, for a caller that brings a token.</summary>
    private sealed class ParentSite : StandInServer
    {
        protected override Answer Respond(HttpListenerRequest request, byte[] body) =>
            request.Url!.AbsolutePath == "/api/child-integration/subscriptions" && request.Headers["Authorization"]?.StartsWith("Bearer ") == true
                ? Json(200, new JArray(new JObject { ["id"] = kept, ["name"] = "Kept renamed", ["alias"] = "kept" }, new JObject { ["id"] = added, ["name"] = "Added", ["alias"] = "added" }))
                : Json(401, new JObject());
    }

    protected override string[] Settings => ["--ParentIntegration:Enabled=true", $"--ParentIntegration:ApiUrl={parent.Url}",
        "--GrantId:Enabled=true", $"--GrantId:AuthServerUri={grantId.Url}", "--GrantId:ResourceOwnerPasswordAppId=amplia", "--GrantId:ResourceOwnerPasswordAppSecret=secret"];

    [Fact]
    public async Task SubscriptionsFollowTheParents()
    {
        await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Kept", ParentSubscriptionId = kept });
        await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Gone", ParentSubscriptionId = gone });

        using (var scope = host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ISyncSubscriptionsJob>().RunAsync(JobCancellationToken.Null);
        grantId.Dispose();
        parent.Dispose();

        // IgnoreQueryFilters is needed to see rows marked deleted; the dictionary is keyed by
        // parent id.
        var subs = await dbAsync(db => db.Set<Subscription>().IgnoreQueryFilters().Where(s => s.ParentSubscriptionId != null).ToDictionaryAsync(s => s.ParentSubscriptionId!.Value));
        // kept takes the parent's new name, gone is marked deleted rather than removed, and added
        // is created with the parent's name and alias.
        Assert.Equal(("Kept renamed", false), (subs[kept].Name, subs[kept].IsDeleted));
        Assert.True(subs[gone].IsDeleted);
        Assert.Equal(("Added", "added", false), (subs[added].Name, subs[added].Alias, subs[added].IsDeleted));
    }
}
