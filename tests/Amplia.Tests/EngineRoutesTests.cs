using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// Over HTTP, the engine's routes hosted in the site, on the names the engine converts into the site's
/// (events, entity types, permissions): the root login records the root user's registration, which the
/// root Owner reads in the events; the users and invites answer a subscription's Admin and refuse its
/// Monitor; the subscriptions list gives the Admin its own subscription, the root Owner every one.
/// </summary>
public sealed class EngineRoutesTests : AmpliaHostTests
{
    protected override bool Served => true;

    protected override string[] Settings =>
        ["--General:RootAuthenticationEnabled=true", $"--General:RootPasswordHash={new PasswordHasher<User>().HashPassword(new User(), "root-secret")}"];

    private async Task<HttpClient> callerAsync(Roles role)
    {
        var app = new Application { Id = Guid.NewGuid(), Name = $"{role}", SubscriptionId = subscription.Id };
        app.AppSubscriptions.Add(new SubscriptionAccess { SubscriptionId = subscription.Id, Roles = [role] });
        var subKey = RandomNumberGenerator.GetBytes(16);
        var key = await addAsync(new ApplicationKey { Id = Guid.NewGuid(), Application = app, Hash = host.Services.GetRequiredService<IApiKeyHasher>().HashKey(subKey), Description = "tests", DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1) });
        var client = host.GetTestClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", new StructuredApiKey(key.Id, subKey, "tests").Encode());
        return client;
    }

    private static IEnumerable<Guid> ids(string subscriptions) => JsonDocument.Parse(subscriptions).RootElement.EnumerateArray().Select(s => s.GetProperty("id").GetGuid());

    [Fact]
    public async Task RootLoginIsRecordedAndEngineRoutesAnswerTheirHoldersAndRefuseOthers()
    {
        var other = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Other" });
        var root = host.GetTestClient();
        var login = await (await root.PostAsJsonAsync("api/root-auth", new { rootPassword = "root-secret" })).Content.ReadFromJsonAsync<JsonElement>();
        root.DefaultRequestHeaders.Authorization = new("RootToken", login.GetProperty("rootToken").GetString());
        var admin = await callerAsync(Roles.Admin);
        var monitor = await callerAsync(Roles.Monitor);

        Assert.Contains("Root user registered", await root.GetStringAsync("api/events"));
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await monitor.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await monitor.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("api/events")).StatusCode);
        Assert.Equal([subscription.Id], ids(await admin.GetStringAsync("api/subscriptions")));
        Assert.Contains(other.Id, ids(await root.GetStringAsync("api/subscriptions")));
    }
}
