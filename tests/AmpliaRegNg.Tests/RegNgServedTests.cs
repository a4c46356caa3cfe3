/*
 * Serves the site with default settings and checks three paths through real requests. A protected
 * unsubscribe token is stored, and a tampered one is refused. The client library authenticates
 * with an application key written straight into the database. The app configuration lists each key
 * medium once, and issue URLs follow from those media.
 */
using System.Net;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Client;
using Melsano.AmpliaRegNg.Site;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AmpliaRegNg.Tests;

/// <summary>
/// Jobs over HTTP against the site served in-process (its own Startup on PostgreSQL, a PKI SDK licence
/// setting that is no licence).
/// </summary>
[Collection(RegNgSite.Collection)]
public class RegNgServedTests : IAsyncLifetime
{
    IHost host = null!;
    HttpClient http = null!;

    public async Task InitializeAsync()
    {
        host = await RegNgSite.ServeAsync();
        http = host.GetTestClient();
    }

    public async Task DisposeAsync()
    {
        await RegNgSite.StopAsync(host);
    }

    [Fact]
    public async Task EmailUnsubscribe_TheMailsTokenStoresTheRequest_ATamperedOneIsRefused()
    {
        // The token as the renewal alert e-mail makes it (MailFormatter.FormatCertificationRenewalAlert).
        var session = new EmailUnsubscribeSession
        {
            EmailAddress = "Holder@Example.com", HolderFirstName = "Holder", NotificationType = NotificationTypes.CertificateExpiration,
            ExpiresOn = DateTimeOffset.UtcNow + EmailUnsubscribeSession.Validity,
        };
        // The session is serialized and protected with the purpose the site uses for unsubscribe
        // tokens, so the site can unprotect it back into the same session.
        var token = host.Services.GetRequiredService<IDataProtectionProvider>()
            .CreateProtector(DataProtectionPurposes.EmailUnsubscribeTokenProtection).Protect(session.Serialize());

        var ok = await http.PostAsync("api/email-unsubscribe-requests?token=" + Uri.EscapeDataString(token), null);
        // Replacing the last four characters of the token breaks its protected payload, so
        // unprotection fails and the request is refused.
        var bad = await http.PostAsync("api/email-unsubscribe-requests?token=" + Uri.EscapeDataString(token[..^4] + "AAAA"), null);

        Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
        Assert.False(bad.IsSuccessStatusCode);
        using var scope = host.Services.CreateScope();
        var stored = await scope.ServiceProvider.GetRequiredService<AppDbContext>().EmailUnsubscribeRequests.SingleAsync();
        Assert.Equal("HOLDER@EXAMPLE.COM", stored.NormalizedEmailAddress);
    }

    [Fact]
    public async Task Client046_AgainstTheSite_AnApplicationsKeyIsTaken_AnUnknownOneRefused()
    {
        // An application and its key as the engine's CreateApplicationKeyAsync makes them.
        var subKey = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        // Only the hash of the 16 random bytes is stored. The secret itself is passed to the
        // client through StructuredApiKey below.
        var key = new ApplicationKey
        {
            Id = Guid.NewGuid(), Application = new Application { Id = Guid.NewGuid(), Name = "Client" }, Description = "tests",
            Hash = host.Services.GetRequiredService<Melsano.Spa.Engine.Authentication.IApiKeyHasher>().HashKey(subKey),
            DateCreated = DateTimeOffset.Now, DateExpires = DateTimeOffset.Now.AddYears(1),
        };
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            db.Add(key);
            await db.SaveChangesAsync();
        }
        // Each client gets its own service container. Its named HttpClient's primary handler is
        // the test server's handler, so the library's requests reach the in-process site.
        IAmpliaRegService client(string apiKey)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddAmpliaReg(o => { o.Endpoint = http.BaseAddress!.ToString(); o.ApiKey = apiKey; });
            services.AddHttpClient(nameof(IAmpliaRegService)).ConfigurePrimaryHttpMessageHandler(() => host.GetTestServer().CreateHandler());
            return services.BuildServiceProvider().GetRequiredService<IAmpliaRegService>();
        }

        // The encoded key carries the key id, the secret bytes and the name. It passes
        // authentication, so the lookup of order "000-000-000" fails with MISSING_ORDER instead.
        var known = await Assert.ThrowsAsync<AmpliaRegException>(() => client(new Melsano.Spa.Engine.Authentication.StructuredApiKey(key.Id, subKey, "Client").Encode()).GetPreApprovedOrderAsync("000-000-000"));
        // An unknown key is rejected before any order lookup, with an exception other than
        // AmpliaRegException.
        var unknown = await Assert.ThrowsAnyAsync<Exception>(() => client("unknown-key").GetPreApprovedOrderAsync("000-000-000"));

        Assert.Equal(ErrorCodes.MISSING_ORDER, known.Code);
        Assert.IsNotType<AmpliaRegException>(unknown);
    }

    [Fact]
    public async Task AppConfiguration_AnswersWithEachKeyMediumOnce_TheCloudOfferedWithoutAdss()
    {
        var answer = await http.GetAsync("api/app-configuration");

        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        using var json = System.Text.Json.JsonDocument.Parse(await answer.Content.ReadAsStringAsync());
        // Each name in enabledKeyMediaTypes is parsed back into a KeyMediaTypes value, and a name
        // outside the enum would throw here.
        var enabled = json.RootElement.GetProperty("enabledKeyMediaTypes").EnumerateArray().Select(m => Enum.Parse<KeyMediaTypes>(m.GetString()!)).ToList();
        Assert.Equal(enabled.Distinct(), enabled);
        Assert.Contains(KeyMediaTypes.Cloud, enabled);
        // Every distinct medium but one is enabled. For example, four distinct enum values must
        // give three enabled media, Cloud among them.
        Assert.Equal(Enum.GetValues<KeyMediaTypes>().Distinct().Count() - 1, enabled.Count);
        // issueUrls holds one entry more than the enabled media. With three media, that means four
        // entries.
        Assert.Equal(enabled.Count + 1, json.RootElement.GetProperty("orderConfig").GetProperty("issueUrls").EnumerateObject().Count());
    }
}
