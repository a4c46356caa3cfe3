/*
 * Tests named trust arbitrator services registered through AddTrustArbitrator().AddAll(). One
 * service reads its document from settings, another from a blob that the test saves through
 * IBlobStorageTrustArbitratorService, and the unnamed service has no Type. Blob storage uses the
 * file system in a temporary directory. The factory lists the named services, and each one decodes
 * its standards and roots.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Commons.TrustArbitrator;
using Melsano.Commons.TrustArbitrator.All;
using Melsano.Commons.TrustArbitrator.BlobStorage;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.Pki;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Commons.Tests;

public class TrustArbitratorTests
{
    /// <summary>
    /// Trust arbitrators as a site registers them: AddTrustArbitrator().AddAll().Configure(section),
    /// one named service from app settings, one from a blob, and the unnamed one with no Type.
    /// </summary>
    [Fact]
    public async Task Named_services_read_their_documents_from_settings_and_blobs()
    {
        // The settings document is built with the same Serialize the services decode, listing the
        // Italy standard and the root "AAEC".
        var document = TrustArbitratorFactory.Serialize(new[] { JsonStandardPkis.Italy }, new List<string> { "AAEC" });
        var settings = new Dictionary<string, string?>
        {
            ["TrustArbitrators:FromSettings:Type"] = "AppSetting", ["TrustArbitrators:FromSettings:Content"] = document,
            ["TrustArbitrators:FromBlob:Type"] = "BlobStorage", ["TrustArbitrators:FromBlob:BlobName"] = "custom.json",
        };
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        // BlobStorageSetup.Build supplies FileSystem blob storage and takes the trust arbitrator
        // registration as a callback, with the "TrustArbitrators" section bound from the separate
        // configuration.
        using var sp = BlobStorageSetup.Build(new() { ["Type"] = "FileSystem", ["Path"] = BlobStorageSetup.TempDir() },
            s => s.AddTrustArbitrator().AddAll().Configure(configuration.GetSection("TrustArbitrators")));
        using var scope = sp.CreateScope();
        // The blob must exist before FromBlob decodes it, so the Brazil document is saved first
        // under the name FromBlob is configured with.
        await scope.ServiceProvider.GetRequiredService<IBlobStorageTrustArbitratorService>()
            .SaveTrustArbitratorAsync("custom.json", new List<JsonStandardPkis> { JsonStandardPkis.Brazil }, new List<string>());

        var services = scope.ServiceProvider.GetRequiredService<ITrustArbitratorServiceFactory>().GetAllTrustArbitratorServices();
        // The asserted order, FromBlob then FromSettings, is what makes services[1] the
        // settings-backed one below.
        Assert.Equal(new[] { "FromBlob", "FromSettings" }, services.Select(s => s.Name));
        var fromSettings = await services[1].DecodeTrustArbitratorAsync();
        Assert.Equal(new[] { JsonStandardPkis.Italy }, fromSettings.standards);
        Assert.Equal(new[] { "AAEC" }, fromSettings.roots);
        Assert.Equal(new[] { JsonStandardPkis.Brazil }, (await services[0].DecodeTrustArbitratorAsync()).standards);
        // No Type on the unnamed service: the Brazilian PKI.
        Assert.Equal(new[] { JsonStandardPkis.Brazil }, (await scope.ServiceProvider.GetRequiredService<ITrustArbitratorService>().DecodeTrustArbitratorAsync()).standards);
    }
}
