using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Xunit;

namespace Engine.Tests.Site;

/// <summary>The engine's jobs, one short test each, through the test site's HTTP API as a client calls it.</summary>
[Collection("site")]
public class JobTests
{
    private readonly TestSiteHost site;
    public JobTests(TestSiteHost site) => this.site = site;

    private static async Task<JsonElement> json(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    private async Task<(HttpClient root, Guid subId)> newSubscriptionAsync()
    {
        var root = await site.RootClientAsync();
        var sub = await json(await root.PostAsJsonAsync("api/subscriptions", new { name = "Sub " + Guid.NewGuid().ToString("N")[..8] }));
        return (root, sub.GetProperty("id").GetGuid());
    }

    private static HttpRequestMessage inSubscription(HttpMethod method, string url, Guid subId, object? body = null)
    {
        var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-Subscription", subId.ToString());
        return request;
    }

    [Fact]
    public async Task Tenancy_RootCreatesSubscription_ListsIt_AndAnonymousIsRefused()
    {
        var (root, subId) = await newSubscriptionAsync();

        var list = await json(await root.GetAsync("api/subscriptions"));
        Assert.Contains(list.EnumerateArray(), s => s.GetProperty("id").GetGuid() == subId);
        var profile = await json(await root.SendAsync(inSubscription(HttpMethod.Get, "api/profile/permissions", subId)));
        Assert.NotEmpty(profile.EnumerateArray());

        Assert.Equal(HttpStatusCode.Unauthorized, (await site.Client.GetAsync("api/subscriptions")).StatusCode);
    }

    [Fact]
    public async Task ApiClients_ApplicationWithApiKey_CallsTheApi_WrongPasswordRefused()
    {
        var (root, subId) = await newSubscriptionAsync();
        var app = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/applications", subId,
            new { name = "App1", authorizationData = new { roles = new[] { "Admin" } } })));
        var appId = app.GetProperty("id").GetGuid();
        var key = await json(await root.SendAsync(inSubscription(HttpMethod.Post, $"api/applications/{appId}/api-keys", subId, new { description = "k1" })));

        var client = site.Host.GetTestClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", key.GetProperty("key").GetString());
        var apps = await json(await client.SendAsync(inSubscription(HttpMethod.Get, "api/applications", subId)));
        Assert.Contains(apps.GetProperty("items").EnumerateArray(), a => a.GetProperty("id").GetGuid() == appId);

        var failed = await json(await site.Client.PostAsJsonAsync("api/root-auth", new { rootPassword = "wrong" }));
        Assert.Equal("InvalidPassword", failed.GetProperty("result").GetString());
    }
}
