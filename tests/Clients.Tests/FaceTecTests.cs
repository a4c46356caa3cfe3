using System.ComponentModel.DataAnnotations;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.Match;
using Melsano.FaceTec.Client;
using Melsano.FaceTec.Engine;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class FaceTecTests
{
    /// <summary>
    /// The section points at the server's Url, and deviceKey defaults to the key each test starts
    /// its FaceTecServer with; the refusal test passes another key and expects FaceTecApiException.
    /// Logging, a memory cache and HttpClient are registered before any FaceTec registration is
    /// added.
    /// </summary>
    private static (ServiceCollection Services, IConfigurationSection Section) setup(FaceTecServer server, string deviceKey = "device-key")
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["FaceTec:Endpoint"] = server.Url,
            ["FaceTec:DeviceKeyIdentifier"] = deviceKey,
            ["FaceTec:PublicFaceScanEncryptionKey"] = "AQID",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging().AddMemoryCache().AddHttpClient();
        return (services, configuration.GetSection("FaceTec"));
    }

    [Fact]
    public async Task Client_SessionTokenThenLivenessIsCheckedButNeverProven()
    {
        using var server = new FaceTecServer("device-key");
        var (collection, section) = setup(server);
        collection.AddFaceTecClient().Configure(section);
        var client = collection.BuildServiceProvider().GetRequiredService<IFaceTecClient>();
        var headers = new FaceTecApiHeaders { FaceTecUserAgent = "sdk-agent", ClientIpAddress = "192.0.2.7" };

        var token = await client.GetSessionTokenAsync(headers);
        Assert.True(token.Success);
        Assert.False(string.IsNullOrEmpty(token.SessionToken));
        // The server keeps the last FaceTec user agent it received, so this checks that the
        // headers given to the call reach the server.
        Assert.Equal("sdk-agent", server.LastFaceTecUserAgent);

        var request = new FaceTecLiveness3dRequest { FaceScan = [1, 2, 3], AuditTrailImage = [4], LowQualityAuditTrailImage = [5] };
        var first = await client.ProcessLiveness3dAsync(request, headers);
        Assert.True(first.WasProcessed);
        Assert.False(first.Success);
        Assert.True(first.FaceScanSecurityChecks!.AuditTrailVerificationCheckSucceeded);
        Assert.True(first.FaceScanSecurityChecks.ReplayCheckSucceeded);
        var replayed = await client.ProcessLiveness3dAsync(request, headers);
        Assert.False(replayed.FaceScanSecurityChecks!.ReplayCheckSucceeded);
    }

    [Fact]
    public async Task Client_ServerRefusalIsFaceTecApiException()
    {
        using var server = new FaceTecServer("device-key");
        var (collection, section) = setup(server, deviceKey: "other-key");
        collection.AddFaceTecClient().Configure(section);
        var client = collection.BuildServiceProvider().GetRequiredService<IFaceTecClient>();

        await Assert.ThrowsAsync<FaceTecApiException>(() => client.GetSessionTokenAsync(new FaceTecApiHeaders()));
    }

    /// <summary>
    /// Answers every request with status 200 and an empty JSON object, while the base class records
    /// each call for the assertion on Calls.
    /// </summary>
    private sealed class ProxyStandIn : StandInServer
    {
        protected override Answer Respond(System.Net.HttpListenerRequest request, byte[] body) => Json(200, new Newtonsoft.Json.Linq.JObject());
    }

    /// <summary>In proxy mode an Endpoint with a path keeps that path, for the config call and the assets URL.</summary>
    [Fact]
    public async Task Client_ProxyEndpointPathIsKept()
    {
        using var proxy = new ProxyStandIn();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["FaceTec:Endpoint"] = proxy.Url + "facetec", ["FaceTec:UsingProxyServer"] = "true", ["FaceTec:ApiKey"] = "k",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging().AddMemoryCache().AddHttpClient();
        services.AddFaceTecClient().Configure(configuration.GetSection("FaceTec"));
        var config = await services.BuildServiceProvider().GetRequiredService<IFaceTecClient>().GetConfigAsync();

        Assert.Equal(proxy.Url + "facetec/assets/facetec-sdk/", config.AssetsBaseUrl);
        // Exactly one call is expected, so GetConfigAsync makes only the config GET against the
        // proxy.
        Assert.Equal(new[] { "GET /facetec/config" }, proxy.Calls);
    }

    /// <summary>The older service face (AddFaceTec) the Signer site's liveness check calls.</summary>
    [Fact]
    public async Task Service_SessionTokenThenLiveness3DWithThatSession()
    {
        using var server = new FaceTecServer("device-key");
        var (collection, section) = setup(server);
        collection.AddFaceTec().Configure(section);
        var service = collection.BuildServiceProvider().GetRequiredService<IFaceTecService>();

        // The token this returns is sent as SessionId in the Liveness3D parameters, and the
        // assertion on SessionTokenCheckSucceeded confirms that the server accepted that session.
        var token = await service.SessionToken(new FaceTecBaseRequest { FaceTecUserAgent = "sdk-agent" }, "192.0.2.7", "browser");
        Assert.True(token.Success);

        var result = await service.Liveness3D(new FaceTecLiveness3DRequest
        {
            FaceTecUserAgent = "sdk-agent",
            Liveness3DParameters = new FaceTecLiveness3DParameters { FaceScan = "AQID", AuditTrailImage = "BA==", SessionId = token.SessionToken },
        }, "192.0.2.7", "browser");
        Assert.False(result.Success);
        Assert.True(result.FaceScanSecurityChecks.SessionTokenCheckSucceeded);
    }

    [Fact]
    public async Task Engine_Liveness3dForwardsToTheServer()
    {
        using var server = new FaceTecServer("device-key");
        var (collection, section) = setup(server);
        collection.AddFaceTecEngine().Configure(section);
        var engine = collection.BuildServiceProvider().GetRequiredService<IFaceTecEngine>();

        var response = await engine.Liveness3dAsync(
            new FaceTecLiveness3dRequest { FaceScan = [7, 8], AuditTrailImage = [9], LowQualityAuditTrailImage = [9] },
            new FaceTecApiHeaders { FaceTecUserAgent = "sdk-agent" });
        Assert.True(response.WasProcessed);
        Assert.False(response.Success);
        Assert.Contains("POST /liveness-3d", server.Calls);
    }

    /// <summary>A match request's threshold is required: one posted without it fails validation, as ASP.NET Core
    /// validates a bound body, instead of matching at level 0.</summary>
    [Fact]
    public void MatchRequests_WithoutTheThresholdAreInvalid()
    {
        // Deserializes with the Web defaults (camelCase, case-insensitive names) and then runs
        // data-annotation validation on all properties, so a value that is absent from the JSON
        // fails any Required-style attribute.
        static bool valid<T>(string json)
        {
            var request = System.Text.Json.JsonSerializer.Deserialize<T>(json, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web))!;
            return Validator.TryValidateObject(request, new ValidationContext(request), new List<ValidationResult>(), validateAllProperties: true);
        }

        // A request with minMatchLevel 0 passes, so the failure in the first case comes from the
        // missing property and not from a low level; each of the three request types is checked
        // the same way.
        Assert.False(valid<FaceTecMatch2d2dRequest>("""{"image0":"AQ==","image1":"Ag=="}"""));
        Assert.True(valid<FaceTecMatch2d2dRequest>("""{"image0":"AQ==","image1":"Ag==","minMatchLevel":0}"""));
        Assert.False(valid<FaceTecMatch3d2dFacePortraitRequest>("""{"subjectIdentifier":"ana","image":"AQ=="}"""));
        Assert.True(valid<FaceTecMatch3d2dFacePortraitRequest>("""{"subjectIdentifier":"ana","image":"AQ==","minMatchLevel":3}"""));
        Assert.False(valid<FaceTecMatch3d2dIdScanRequest>("""{"subjectIdentifier":"ana","idScan":"AQ=="}"""));
        Assert.True(valid<FaceTecMatch3d2dIdScanRequest>("""{"subjectIdentifier":"ana","idScan":"AQ==","minMatchLevel":3}"""));
    }
}
