using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Amplia.Tests;

/// <summary>
/// The anonymous PKI endpoints (/crls/..., /certs/..., /ocsp/...) on the CAs of the site, and the
/// key-store clusters (api/key-stores/clusters) the site's start sets up from the KeyStores settings.
/// </summary>
public sealed class PkiServicesTests : AmpliaHostTests
{
    protected override string[] Settings =>
    [
        "--Amplia:OcspEnabled=true",
        "--KeyStores:Pool:Type=Database", "--KeyStores:Pool:IsCluster=true", "--KeyStores:Pool:A:MaxPinSize=16", "--KeyStores:Pool:B:MaxPinSize=16",
        "--KeyStores:Broken:Type=Database", "--KeyStores:Broken:IsCluster=true", "--KeyStores:Broken:HealthCheckType=GetKeyInfo",
        "--KeyStores:Broken:HealthCheckIntervalSeconds=0.2", "--KeyStores:Broken:HealthCheckKeyParametersJson={}", "--KeyStores:Broken:C:MaxPinSize=16",
    ];

    private static async Task<(byte[] content, string type)> fileAsync(Task<IActionResult> action)
        => await action is FileContentResult file ? (file.FileContents, file.ContentType) : (null!, null!);

    private static (string, string) hex((byte[] content, string type) file) => (Convert.ToHexString(file.content), file.type);

    [Fact]
    public async Task LatestCrlAndCACertificateAreServedByTheCAsRepositoryName()
    {
        var ca = await seedCAAsync("Issuing");
        using var scope = host.Services.CreateScope();
        var blobs = scope.ServiceProvider.GetRequiredService<BlobStorage>();
        byte[] crl = [0x30, 0x01, 0x01], cert = [0x30, 0x02, 0x02, 0x02];
        await blobs.PutAsync(BlobStorageFolders.LatestCrls, "Issuing", crl);
        await blobs.PutAsync(BlobStorageFolders.CACertificates, ca.Id.ToString(), cert);
        var downloads = controller<PkiDownloadsController>(scope, role: null);

        Assert.Equal((Convert.ToHexString(crl), "application/pkix-crl"), hex(await fileAsync(downloads.GetCrl("Issuing"))));
        Assert.Equal((Convert.ToHexString(cert), "application/pkix-cert"), hex(await fileAsync(downloads.GetCertDer("Issuing"))));
        // PEM, whose header the PKI SDK names with its hidden strings.
        Assert.Contains($"-----\n{Convert.ToBase64String(cert)}\n-----END ", System.Text.Encoding.ASCII.GetString((await fileAsync(downloads.GetCertPlainText("Issuing"))).content));
        Assert.IsType<NotFoundResult>(await downloads.GetCrl("Other"));
        Assert.IsType<NotFoundResult>(await downloads.GetCertDer("Other"));
        // The chain is made of the decoded certificates, which the PKI SDK decodes only behind the licence.
        await Assert.ThrowsAsync<LicenseException>(() => downloads.GetCertChain("Issuing"));
    }

    [Fact]
    // Each answer, even an unsigned refusal (OCSP off, unknown CA, malformed request), is made by the PKI SDK's generator.
    public async Task OcspStopsAtTheLicenceForAnyRequest()
    {
        await seedCAAsync("Active");
        using var scope = host.Services.CreateScope();
        foreach (var name in new[] { "Active", "Unknown" })
        {
            var ocsp = controller<OcspController>(scope, role: null);
            ocsp.Request.Body = new MemoryStream([0x30, 0x00]);
            await Assert.ThrowsAsync<LicenseException>(() => ocsp.OcspByName(name));
        }
    }

    [Fact]
    public async Task ClustersListTheirNodesAndNodesFailingTheirHealthCheckGoDownButStillServe()
    {
        using var scope = host.Services.CreateScope();
        // As the site's start (AppInit, behind the licence) does.
        scope.ServiceProvider.GetRequiredService<IKeyStoreClusterMonitor>().Initialize();
        var keyStores = controller<KeyStoresController>(scope);
        await Task.Delay(1000);

        var clusters = keyStores.GetClusterStates().Clusters.ToDictionary(c => c.Name);
        Assert.Equal(["A", "B"], clusters["Pool"].Nodes.Select(n => n.Name));
        Assert.All(clusters["Pool"].Nodes, n => Assert.True(n.IsHealthy));
        Assert.False(Assert.Single(clusters["Broken"].Nodes).IsHealthy);
        // A cluster store is used through its next node, healthy or not.
        var keys = controller<KeysController>(scope);
        var key = await keys.Post(new CreateKeyRequest { Name = "aes", KeyType = Melsano.Amplia.Api.KeyTypes.AES, KeyStore = "Broken" });
        Assert.Equal("Broken", key.KeyStore);
    }
}
