/*
 * Drives the shared test site over HTTP through the test server, one fact per engine feature. Most
 * facts first create a fresh subscription as root, so their data does not clash with other facts
 * on the same database. Later requests pick that subscription through the X-Subscription header.
 * Anonymous calls use site.Client, root calls use the client from RootClientAsync, and API key
 * calls use a new test client carrying X-Api-Key.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Engine.Tests.Site;

/// <summary>The engine's jobs, one short test each, through the test site's HTTP API as a client calls it.</summary>
[Collection("site")]
public class JobTests
{
    private readonly TestSiteHost site;
    public JobTests(TestSiteHost site) => this.site = site;

    /// <summary>
    /// Fails with status, method, URL and body when the response is not a success, so a broken call
    /// shows its cause. An empty body yields a default JsonElement instead of a parse error.
    /// </summary>
    private static async Task<JsonElement> json(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, $"{(int)response.StatusCode} {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// The subscription name gets the first eight hex characters of a new Guid, so repeated runs
    /// create distinct names. Returns the root client together with the new id.
    /// </summary>
    private async Task<(HttpClient root, Guid subId)> newSubscriptionAsync()
    {
        var root = await site.RootClientAsync();
        var sub = await json(await root.PostAsJsonAsync("api/subscriptions", new { name = "Sub " + Guid.NewGuid().ToString("N")[..8] }));
        return (root, sub.GetProperty("id").GetGuid());
    }

    /// <summary>
    /// The body is sent as JSON only when one is given; otherwise the request has no content.
    /// </summary>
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

        // The same listing without credentials is refused with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await site.Client.GetAsync("api/subscriptions")).StatusCode);
        // The site note endpoint also requires authentication: root reads the text note, anonymous
        // gets 401.
        Assert.Equal("note", await root.GetStringAsync("api/site-note"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await site.Client.GetAsync("api/site-note")).StatusCode);
    }

    [Fact]
    public async Task Authentication_UnregisteredAuthorizationScheme_IsUnauthorized()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "api/subscriptions");
        // Basic is a scheme the site does not handle, so the request is treated as unauthenticated
        // and gets 401.
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", "dXNlcjpwdw==");
        Assert.Equal(HttpStatusCode.Unauthorized, (await site.Client.SendAsync(request)).StatusCode);
    }

    [Fact]
    public async Task Tenancy_ClaimAccess_WithAnInviteCode_GivesItsRoles()
    {
        var (root, subId) = await newSubscriptionAsync();
        var created = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/invites", subId,
            new { emailAddress = "root@localhost", inviteAuthorizationData = new { authorizationData = new { roles = new[] { "Member" } } } })));

        // Root claims the invite it has just created, so root itself gains the invite's Member
        // role in the subscription.
        await json(await root.PostAsJsonAsync("api/claim-access", new { claimCode = created.GetProperty("claimCode").GetString() }));
        // Root has the fixed agent id RootAgentId, so its subscription roles can be read back
        // through the users endpoint.
        var rootId = Melsano.Spa.Engine.EngineConstants.RootAgentId;
        var permissions = await json(await root.SendAsync(inSubscription(HttpMethod.Get, $"api/users/{rootId}/permissions", subId)));
        Assert.Equal("Member", permissions.GetProperty("roles").EnumerateArray().Single().GetString());
        // A claim code works only once: claiming it again fails.
        Assert.False((await root.PostAsJsonAsync("api/claim-access", new { claimCode = created.GetProperty("claimCode").GetString() })).IsSuccessStatusCode);
    }

    [Fact]
    public async Task ApiClients_ApplicationWithApiKey_CallsTheApi_WrongPasswordRefused()
    {
        var (root, subId) = await newSubscriptionAsync();
        // An application with the Admin role. Its API key is then used with no root credentials at
        // all.
        var app = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/applications", subId,
            new { name = "App1", authorizationData = new { roles = new[] { "Admin" } } })));
        var appId = app.GetProperty("id").GetGuid();
        var key = await json(await root.SendAsync(inSubscription(HttpMethod.Post, $"api/applications/{appId}/api-keys", subId, new { description = "k1" })));

        var client = site.Host.GetTestClient();
        // The key alone authenticates this client, while the X-Subscription header still picks the
        // subscription.
        client.DefaultRequestHeaders.Add("X-Api-Key", key.GetProperty("key").GetString());
        var apps = await json(await client.SendAsync(inSubscription(HttpMethod.Get, "api/applications", subId)));
        Assert.Contains(apps.GetProperty("items").EnumerateArray(), a => a.GetProperty("id").GetGuid() == appId);

        // A wrong root password still gets a success status; the refusal is in the result field as
        // InvalidPassword.
        var failed = await json(await site.Client.PostAsJsonAsync("api/root-auth", new { rootPassword = "wrong" }));
        Assert.Equal("InvalidPassword", failed.GetProperty("result").GetString());
    }

    /// <summary>Public-key login rests on the PKI SDK, whose licence check stays in force: without a licence the key is refused.</summary>
    [Fact]
    public async Task ApiClients_PublicKeyRefused_WithoutAPkiSdkLicence()
    {
        var (root, subId) = await newSubscriptionAsync();
        var app = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/applications", subId,
            new { name = "PkApp", authorizationData = new { roles = new[] { "Admin" } } })));
        // A freshly made self-signed certificate, valid from a day ago for 30 days, so its dates
        // cannot be why it is refused.
        using var rsa = System.Security.Cryptography.RSA.Create(2048);
        var cert = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=PkApp", rsa,
                System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30)).RawData;

        var response = await root.SendAsync(inSubscription(HttpMethod.Post, $"api/applications/{app.GetProperty("id").GetGuid()}/public-keys", subId,
            new { description = "pk", certificateContent = cert }));
        // The refusal is 422 with BadCertificate in the body.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
        Assert.Contains("BadCertificate", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Members_UserInSubscription_Invite_EmailedClaimedAndFulfilled_AgentLocked()
    {
        var (root, subId) = await newSubscriptionAsync();
        // A random subject keeps each run's user distinct.
        var user = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/users", subId,
            new { name = "Ann", emailAddress = "ann@localhost", subject = Guid.NewGuid().ToString(), authorizationData = new { roles = new[] { "Member" } } })));
        var userId = user.GetProperty("id").GetGuid();
        var users = await json(await root.SendAsync(inSubscription(HttpMethod.Get, "api/users", subId)));
        Assert.Contains(users.GetProperty("items").EnumerateArray(), u => u.GetProperty("id").GetGuid() == userId);

        var created = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/invites", subId,
            new { emailAddress = "bob@localhost", inviteAuthorizationData = new { authorizationData = new { roles = new[] { "Admin" } } } })));
        // emailSent, together with the outbox check below, shows the invite mail went out carrying
        // the claim code.
        Assert.True(created.GetProperty("emailSent").GetBoolean());
        var inviteId = created.GetProperty("invite").GetProperty("id").GetGuid();
        var code = await json(await root.SendAsync(inSubscription(HttpMethod.Get, $"api/invites/{inviteId}/claim-code", subId)));
        // The claim code endpoint returns the same code the create response gave.
        Assert.Equal(created.GetProperty("claimCode").GetString(), code.GetString());
        lock (OutboxProviderFactory.Sent) Assert.Contains(OutboxProviderFactory.Sent, m => m.Body.Contains(code.GetString()!));

        // Fulfilling gives the invite's Admin role to the existing user and deletes the invite.
        await json(await root.SendAsync(inSubscription(HttpMethod.Post, $"api/invites/{inviteId}/fulfill", subId, new { userId, deleteInvite = true })));
        var permissions = await json(await root.SendAsync(inSubscription(HttpMethod.Get, $"api/users/{userId}/permissions", subId)));
        Assert.Contains("Admin", permissions.ToString());

        // The lock is set through the agents endpoint and shows on the user as isLocked.
        await json(await root.SendAsync(inSubscription(HttpMethod.Put, $"api/agents/{userId}/lock-status", subId, new { @lock = true, description = "test" })));
        var locked = await json(await root.SendAsync(inSubscription(HttpMethod.Get, $"api/users/{userId}", subId)));
        Assert.True(locked.GetProperty("isLocked").GetBoolean());
    }

    [Fact]
    public async Task Audit_EventsOfTheSubscription_AndEntityLookup()
    {
        var (root, subId) = await newSubscriptionAsync();
        // Creating the application is what puts at least one event into the new subscription's
        // event list.
        var app = await json(await root.SendAsync(inSubscription(HttpMethod.Post, "api/applications", subId, new { name = "Audited", authorizationData = new { roles = new[] { "Member" } } })));
        var appId = app.GetProperty("id").GetGuid();

        var events = await json(await root.SendAsync(inSubscription(HttpMethod.Get, "api/events", subId)));
        Assert.NotEmpty(events.GetProperty("items").EnumerateArray());
        // Bulk lookup takes type and id pairs, and its result includes the application's name.
        var lookup = await json(await root.SendAsync(inSubscription(HttpMethod.Put, "api/entities/bulk-lookup", subId, new[] { new { type = "Application", id = appId } })));
        Assert.Contains("Audited", lookup.ToString());

        // A member application may not read its own activity: the permission check refuses it with 403.
        var key = await json(await root.SendAsync(inSubscription(HttpMethod.Post, $"api/applications/{appId}/api-keys", subId, new { description = "k" })));
        var member = site.Host.GetTestClient();
        member.DefaultRequestHeaders.Add("X-Api-Key", key.GetProperty("key").GetString());
        Assert.Equal(HttpStatusCode.Forbidden, (await member.SendAsync(inSubscription(HttpMethod.Get, $"api/applications/{appId}/events", subId))).StatusCode);
    }

    [Fact]
    public async Task Uploads_WholeFile_DownloadsByItsLink()
    {
        var root = await site.RootClientAsync();
        var form = new MultipartFormDataContent
        {
            { new StringContent("note.txt"), "name" },
            { new StringContent("text/plain"), "contentType" },
            { new ByteArrayContent("hello engine"u8.ToArray()), "file", "note.txt" },
        };
        var file = await json(await root.PostAsync("api/uploads", form));
        // The returned location is fetched anonymously and yields the uploaded bytes.
        var download = await site.Client.GetAsync(file.GetProperty("location").GetString());
        Assert.Equal("hello engine", await download.Content.ReadAsStringAsync());

        // A name whose extension does not fit the declared type is refused with the field's error.
        var png = new MultipartFormDataContent
        {
            { new StringContent("note.png"), "name" },
            { new StringContent("text/plain"), "contentType" },
            { new ByteArrayContent("hello engine"u8.ToArray()), "file", "note.png" },
        };
        var refused = await root.PostAsync("api/uploads", png);
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains("'.png' is not valid", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Uploads_Segmented_LastSegmentCompletesTheFile()
    {
        var root = await site.RootClientAsync();
        // The ticket string is passed back URL-escaped in the query of the upload request.
        var ticket = await json(await root.PostAsync("api/uploads/segmented-upload-ticket", null));
        var bytes = "in one segment"u8.ToArray();
        var form = new MultipartFormDataContent
        {
            { new StringContent("seg.txt"), "name" },
            { new StringContent("text/plain"), "contentType" },
            { new ByteArrayContent(bytes), "file", "seg.txt" },
        };
        // The range runs from 0 to length-1 of length. For these 14 bytes it is bytes 0-13/14, so
        // this one segment is also the last, and the response is the finished file.
        form.Headers.ContentRange = new System.Net.Http.Headers.ContentRangeHeaderValue(0, bytes.Length - 1, bytes.Length);
        var file = await json(await root.PostAsync($"api/uploads?ticket={Uri.EscapeDataString(ticket.GetString()!)}", form));
        var download = await site.Client.GetAsync(file.GetProperty("location").GetString());
        Assert.Equal("in one segment", await download.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Operations_SystemHealth_I18n_ClientConfiguration()
    {
        await json(await site.Client.GetAsync("api/system/health"));
        // Only a success status is checked for the English i18n resource; its body is not parsed.
        var i18n = await site.Client.GetAsync("api/i18n/en");
        Assert.True(i18n.IsSuccessStatusCode);
        var config = await json(await site.Client.GetAsync("api/configuration"));
        // The client configuration reports OIDC as disabled for this site.
        Assert.False(config.GetProperty("oidc").GetProperty("enabled").GetBoolean());
    }

    [Fact]
    public async Task ThemeAssets_FromTheBlobStorage_ByNameWithoutExtension_RevalidatedByETag_MissingOneNotStored()
    {
        // A random name keeps this asset apart from blobs left by other runs.
        var name = "logo-" + Guid.NewGuid().ToString("N")[..8];
        // The blob is written straight into the Assets folder through a scoped storage service,
        // not through the API.
        using (var scope = site.Host.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<Melsano.Commons.BlobStorage.IBlobStorage<BlobStorageFolders>>()
                .PutAsync(BlobStorageFolders.Assets, name + ".png", new byte[] { 0x89, 0x50, 0x4e, 0x47 });

        // Requested without its .png extension, the asset is still served as image/png.
        var asset = await site.Client.GetAsync($"theme-assets/{name}");
        Assert.Equal("image/png", asset.Content.Headers.ContentType?.MediaType);
        var again = new HttpRequestMessage(HttpMethod.Get, $"theme-assets/{name}");
        // Sending the ETag back in If-None-Match gets 304.
        again.Headers.IfNoneMatch.Add(asset.Headers.ETag!);
        Assert.Equal(HttpStatusCode.NotModified, (await site.Client.SendAsync(again)).StatusCode);
        var missing = await site.Client.GetAsync($"theme-assets/{name}-none");
        // A missing asset is 404 with no-store, so the miss is not kept by caches.
        Assert.Equal((HttpStatusCode.NotFound, "no-store"), (missing.StatusCode, missing.Headers.CacheControl?.ToString()));
    }

    [Fact]
    public async Task Operations_Servers_AndHangfireDashboardByTicket()
    {
        var root = await site.RootClientAsync();
        var servers = await json(await root.GetAsync("api/servers"));
        Assert.NotEmpty(servers.EnumerateArray());

        // Without a ticket the dashboard does not open.
        Assert.NotEqual(HttpStatusCode.OK, (await site.Client.GetAsync("hangfire")).StatusCode);
        var ticket = await json(await root.GetAsync("api/admin/hangfire-ticket"));
        var dashboard = new HttpRequestMessage(HttpMethod.Get, "hangfire");
        // The ticket from the admin endpoint, URL-escaped, goes in the hangfire_ticket cookie, and
        // with it the dashboard answers 200.
        dashboard.Headers.Add("Cookie", "hangfire_ticket=" + Uri.EscapeDataString(ticket.GetString()!));
        Assert.Equal(HttpStatusCode.OK, (await site.Client.SendAsync(dashboard)).StatusCode);
    }
}
