using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Site jobs and the rules they rest on, through the site's own classes.
/// </summary>
public class SiteJobsTests
{
    [Fact]
    public async Task DeleteBlobJobRemovesTheBlobs()
    {
        var section = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["BlobStorage:Type"] = "FileSystem",
            ["BlobStorage:Path"] = Directory.CreateTempSubdirectory("signer-blobs").FullName,
        }).Build().GetSection("BlobStorage");
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IExecutionLocator, ExecutionLocator>();
        services.AddDataProtection().UseEphemeralDataProtectionProvider();
        services.AddBlobStorage<BlobStorageFolders>().AddFileSystem().Configure(section);
        using var sp = services.BuildServiceProvider();
        var storage = sp.GetRequiredService<IBlobStorage<BlobStorageFolders>>();
        await storage.PutAsync(BlobStorageFolders.Telrivik, "a", [1]);
        await storage.PutAsync(BlobStorageFolders.Telrivik, "b", [2]);
        var job = ActivatorUtilities.CreateInstance<DeleteBlobJob>(sp);

        await job.RunAsync(BlobStorageFolders.Telrivik, "a", JobCancellationToken.Null);
        await job.RunAsync(BlobStorageFolders.Telrivik, ["b", "never-stored"], JobCancellationToken.Null);

        Assert.False(await storage.ExistsAsync(BlobStorageFolders.Telrivik, "a"));
        Assert.False(await storage.ExistsAsync(BlobStorageFolders.Telrivik, "b"));
    }

    [Fact]
    public void WebhookSignatureSignsTimestampAndPayload()
    {
        var at = DateTimeOffset.FromUnixTimeSeconds(1700000000);
        var expected = Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(
            "whsec_k"u8.ToArray(), "1700000000.{\"a\":1}"u8.ToArray())).ToLowerInvariant();

        Assert.Equal("t=1700000000,v1=" + expected, WebhookSignature.Compute("whsec_k", "{\"a\":1}", at));
        Assert.StartsWith(WebhookSignature.SecretPrefix, WebhookSignature.GenerateSecret());
    }
}
