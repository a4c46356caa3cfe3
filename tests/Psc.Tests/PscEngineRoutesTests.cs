/*
 * Runs the site over HTTP, first as the root user and then as API-key clients holding subscription
 * roles, and checks which engine routes answer each of them. Settings derives the root password
 * hash at startup. The login token becomes the root client's Authorization header. The root client
 * then creates the subscription, and the applications and keys from which the role clients are
 * built.
 */
using System.Net;
using System.Net.Http.Json;
using Melsano.Psc.Site.Entities;
using Microsoft.AspNetCore.Identity;
using Newtonsoft.Json.Linq;

namespace Psc.Tests;

/// <summary>
/// Over HTTP, the engine's routes the site hosts: the root login (recorded as the root user's creation), the
/// installation-wide routes to the root Owner only, users and invites by the subscription roles' equivalents.
/// </summary>
public sealed class PscEngineRoutesTests : PscHostTests
{
    protected override bool Served => true;

    /// <summary>
    /// ASP.NET Core Identity's PasswordHasher computes the hash on each run, so the test only needs
    /// to post the plain password root-pw.
    /// </summary>
    protected override string[] Settings =>
        ["--General:RootAuthenticationEnabled=true", "--General:RootPasswordHash=" + new PasswordHasher<User>().HashPassword(new User(), "root-pw")];

    private static async Task<JToken> json(HttpResponseMessage response)
    {
        // Checking the status first makes a refused call fail on its status code rather than on
        // parsing.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RootLoginIsRecordedAndTheEngineRoutesAnswerByRole()
    {
        var root = http();
        var login = await json(await root.PostAsJsonAsync("api/root-auth", new { rootPassword = "root-pw" }));
        Assert.Equal("Success", (string)login["result"]);
        root.DefaultRequestHeaders.Add("Authorization", "RootToken " + login["rootToken"]);
        // The root login itself is the only recorded event, and it names a User entity.
        var created = Assert.Single((await json(await root.GetAsync("api/events")))["items"]!);
        Assert.Equal(("User", "ffffffff-ffff-ffff-ffff-ffffffffffff"), ((string)created["entityType"], (string)created["entityId"]));

        var subscription = (string)(await json(await root.PostAsJsonAsync("api/subscriptions", new { name = "Acme" })))["id"];
        root.DefaultRequestHeaders.Add("X-Subscription", subscription);
        // Each role client uses a new application granted only that role and an API key created
        // for it. The X-Subscription header ties the client to the new subscription.
        async Task<HttpClient> member(string role)
        {
            var app = await json(await root.PostAsJsonAsync("api/applications", new { name = role, authorizationData = new { roles = new[] { role } } }));
            var key = await json(await root.PostAsJsonAsync($"api/applications/{app["id"]}/api-keys", new { description = "tests" }));
            var client = http();
            client.DefaultRequestHeaders.Add("X-Api-Key", (string)key["key"]);
            client.DefaultRequestHeaders.Add("X-Subscription", subscription);
            return client;
        }
        var admin = await member("Admin");
        var manager = await member("Manager");

        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await manager.GetAsync("api/invites")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await manager.GetAsync("api/users")).StatusCode);
        // The installation's subscription list is the root Owner's alone.
        Assert.Equal(HttpStatusCode.Forbidden, (await admin.GetAsync("api/subscriptions")).StatusCode);
        Assert.Single(await json(await root.GetAsync("api/subscriptions")));
    }
}
