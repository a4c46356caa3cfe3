using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// The served site with the engine's root login: the engine's routes by role.
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgEngineRoutesTests : IAsyncLifetime
{
    const string RootPassword = "root-pass-1";
    IHost host = null!;
    Guid raId, typeId;

    public async Task InitializeAsync()
    {
        host = await RegNgSite.ServeAsync("--General:RootAuthenticationEnabled=true",
            "--General:RootPasswordHash=" + new PasswordHasher<User>().HashPassword(new User(), RootPassword));
        using var scope = host.Services.CreateScope();
        (raId, typeId) = await RegNgSite.SeedBrazilAuthoritiesAsync(scope.ServiceProvider);
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Assets, "pdf-background.png",
            Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC"));
    }

    public async Task DisposeAsync() => await RegNgSite.StopAsync(host);

    async Task<HttpClient> rootAsync()
    {
        var login = await (await host.GetTestClient().PostAsJsonAsync("api/root-auth", new { rootPassword = RootPassword })).Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        Assert.Equal("Success", login.GetProperty("result").GetString());
        var client = host.GetTestClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("RootToken", login.GetProperty("rootToken").GetString());
        return client;
    }

    async Task<HttpClient> keyedAsync(Roles role)
    {
        var client = host.GetTestClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", await RegNgSite.ApplicationKeyAsync(host, raId, role));
        client.DefaultRequestHeaders.Add("X-Subscription", raId.ToString());
        return client;
    }

    [Fact]
    public async Task EngineRoutes_RootLoginRecordsItsUser_UsersAndInvitesAnswerTheCoordinator_NotAnAgent()
    {
        var root = await rootAsync();
        var (coordinator, agent) = (await keyedAsync(Roles.Coordinator), await keyedAsync(Roles.ValidationAgent));

        var events = await root.GetAsync("api/events");
        Assert.Equal(HttpStatusCode.OK, events.StatusCode);
        Assert.Contains("Root user registered", await events.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await coordinator.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await agent.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await coordinator.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await agent.GetAsync("api/invites")).StatusCode);
        // The installation's subscriptions and events are the root's; the engine's child integration no one's.
        Assert.Equal(HttpStatusCode.OK, (await root.GetAsync("api/subscriptions")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await coordinator.GetAsync("api/subscriptions")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await coordinator.GetAsync("api/events")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await root.GetAsync("api/child-integration/subscriptions")).StatusCode);
    }
}
