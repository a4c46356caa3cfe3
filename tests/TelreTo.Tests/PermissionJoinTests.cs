using System.Net;
using System.Net.Http.Json;
using Melsano.Spa.Engine;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Over HTTP, through the site's own authentication and permission policies: a route whose checked
/// name is joined to a granted one (the documents list's ReadOwnDocument is ReadDocuments) answers
/// an application in a role that reads documents and refuses a viewer.
/// </summary>
public class PermissionJoinTests : TelreToHostTests
{
    private static readonly string rootPasswordHash = new Microsoft.AspNetCore.Identity.PasswordHasher<User>().HashPassword(new User(), "root-secret");

    protected override string[] Settings => ["--General:RootAuthenticationEnabled=true", $"--General:RootPasswordHash={rootPasswordHash}"];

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
        Assert.Equal(HttpStatusCode.OK, (await manager.GetAsync("api/settings/bio")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await viewer.GetAsync("api/settings/webhook-settings")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await manager.GetAsync("api/timestamp-tiers")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await rootAdmin.GetAsync("api/timestamp-tiers")).StatusCode);
    }

    /// <summary>
    /// The engine's routes hosted in the site check the engine's names: the users list and the invites
    /// answer the subscription Admin (member read and update) and refuse a viewer; the events list (system
    /// administration) answers the root Admin and refuses the subscription Admin, who lists only its own
    /// subscription; the engine's errors answer with the site's codes.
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
        // the installation's subscriptions to the root Admin, its own to a subscription Admin
        Assert.Contains(JArray.Parse(await rootAdmin.GetStringAsync("api/subscriptions")), s => (Guid)s["id"]! != subscription.Id);
        Assert.Equal([subscription.Id], JArray.Parse(await admin.GetStringAsync("api/subscriptions")).Select(s => (Guid)s["id"]!));

        using var badHeader = new HttpRequestMessage(HttpMethod.Get, "api/users") { Headers = { { "X-Subscription", "not-a-guid" } } };
        var refused = await admin.SendAsync(badHeader);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, refused.StatusCode);
        Assert.Contains("\"InvalidHeader\"", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Root_login_succeeds_with_the_root_password_and_records_the_root_user()
    {
        var client = host.GetTestClient();

        var refused = JObject.Parse(await (await client.PostAsJsonAsync("api/root-auth", new { rootPassword = "wrong" })).Content.ReadAsStringAsync());
        var login = JObject.Parse(await (await client.PostAsJsonAsync("api/root-auth", new { rootPassword = "root-secret" })).Content.ReadAsStringAsync());

        Assert.Equal("InvalidPassword", (string)refused["result"]!);
        Assert.Equal("Success", (string)login["result"]!);
        Assert.False(string.IsNullOrEmpty((string)login["rootToken"]!));
        var events = await dbAsync(db => db.Events.Where(e => e.EntityId == EngineConstants.RootAgentId).ToListAsync());
        Assert.Contains(events, e => e.Type == EventTypes.CreateUser);
    }
}
