using System.Net;
using System.Security.Cryptography;
using Melsano.Spa.Engine.Authentication;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Over HTTP, through the site's own authentication and permission policies: a route whose checked
/// name is joined to a granted one (the documents list's ReadOwnDocument is ReadDocuments) answers
/// an application in a role that reads documents and refuses a viewer.
/// </summary>
public class PermissionJoinTests : TelreToHostTests
{
    private async Task<HttpClient> callerAsync(Roles role, RootRoles[]? rootRoles = null)
    {
        var app = new Application { Id = Guid.NewGuid(), Name = $"{role}{rootRoles?.Length}", SubscriptionId = subscription.Id, RootRoles = rootRoles ?? [] };
        app.AppSubscriptions.Add(new SubscriptionAccess { SubscriptionId = subscription.Id, Roles = [role] });
        var subKey = RandomNumberGenerator.GetBytes(16);
        var key = await addAsync(new ApplicationKey { Id = Guid.NewGuid(), Application = app, Hash = host.Services.GetRequiredService<IApiKeyHasher>().HashKey(subKey), Description = "tests", DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1) });
        var client = host.GetTestServer().CreateClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", new StructuredApiKey(key.Id, subKey, "tests").Encode());
        return client;
    }

    [Fact]
    public async Task Joined_route_answers_a_role_that_holds_the_granted_name_and_refuses_a_viewer()
    {
        var requester = await callerAsync(Roles.CredentialRequester);
        var viewer = await callerAsync(Roles.Viewer);

        Assert.Equal(HttpStatusCode.OK, (await requester.GetAsync("api/documents")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync("api/documents")).StatusCode);
    }

    /// <summary>
    /// The subscription's settings are changed by the roles that update its FortFace settings; the
    /// system routes (here the timestamp tiers) answer the root Admin only.
    /// </summary>
    [Fact]
    public async Task Settings_answer_a_subscription_manager_and_system_routes_the_root_admin()
    {
        var manager = await callerAsync(Roles.CredentialManager);
        var viewer = await callerAsync(Roles.Viewer);
        var rootAdmin = await callerAsync(Roles.Viewer, [RootRoles.Admin]);

        Assert.Equal(HttpStatusCode.OK, (await manager.GetAsync("api/settings/webhook-settings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync("api/settings/webhook-settings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await manager.GetAsync("api/timestamp-tiers")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await rootAdmin.GetAsync("api/timestamp-tiers")).StatusCode);
    }

    /// <summary>
    /// The engine's routes hosted in the site check the engine's names: the users list and the invites
    /// answer the subscription Admin (member read and update) and refuse a viewer; the events list (system
    /// administration) answers the root Admin and refuses the subscription Admin.
    /// </summary>
    [Fact]
    public async Task Engine_users_invites_and_events_answer_their_holders_and_refuse_others()
    {
        var admin = await callerAsync(Roles.Admin);
        var viewer = await callerAsync(Roles.Viewer);
        var rootAdmin = await callerAsync(Roles.Viewer, [RootRoles.Admin]);

        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync($"api/users/subject/{ana.Subject}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await rootAdmin.GetAsync("api/events")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("api/events")).StatusCode);
    }
}
