/*
 * Tests the scanner client against a local ScannerServer through one flow. A session is created, a
 * document is uploaded into it on the server side, and the session and its document are read back.
 * The section helper gives the enabled and disabled services the same settings, differing only in
 * Disabled.
 */
using System.Security.Cryptography;
using Melsano.Scanner.Api;
using Melsano.Scanner.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StandIns;

namespace Clients.Tests;

public class ScannerTests
{
    private static IConfigurationSection section(ScannerServer server, bool disabled = false) =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Scanner:Endpoint"] = server.Url,
            ["Scanner:ApiKey"] = "key",
            ["Scanner:Disabled"] = disabled.ToString(),
        }).Build().GetSection("Scanner");

    /// <summary>
    /// A site creates a scan session, the user scans into it, the site reads the session's document and its content;
    /// unknown sessions map to ScannerException and a disabled integration refuses before calling the API.
    /// </summary>
    [Fact]
    public async Task ScanSession_CreatedScannedAndRead()
    {
        using var server = new ScannerServer("key");
        var services = new ServiceCollection();
        services.AddScanner().Configure(section(server));
        var scanner = services.BuildServiceProvider().GetRequiredService<IScannerService>();

        var created = await scanner.CreateScanSessionAsync("https://site.test/back");
        var scanned = new byte[] { 0x25, 0x50, 0x44, 0x46, 1, 2, 3 };
        Assert.True(server.Upload(created.ScanSessionId, "scan.pdf", scanned));
        // A session takes a single upload; the server refuses the second by returning false.
        Assert.False(server.Upload(created.ScanSessionId, "second.pdf", scanned));

        var session = await scanner.GetScanSessionAsync(created.ScanSessionId);
        Assert.Equal(ScanSessionResults.Success, session.Result);
        var document = Assert.Single(session.Documents);
        Assert.Equal("scan.pdf", document.FileName);
        Assert.Equal(HashAlgorithmName.SHA256, document.Hash.Algorithm);
        // The document's hash is the SHA-256 of exactly the uploaded bytes, Base64-encoded, and
        // its content returns those same bytes.
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(scanned)), document.Hash.Value);
        Assert.Equal(scanned, await document.GetContentAsync());

        // A new random Guid names no session and maps to ScanSessionNotFound.
        var error = await Assert.ThrowsAsync<ScannerException>(() => scanner.GetScanSessionAsync(Guid.NewGuid()));
        Assert.Equal(ErrorCodes.ScanSessionNotFound, error.Code);

        var disabled = new ServiceCollection();
        disabled.AddScanner().Configure(section(server, disabled: true));
        var off = disabled.BuildServiceProvider().GetRequiredService<IScannerService>();
        // The disabled service throws InvalidOperationException even for a session that exists on
        // the server.
        await Assert.ThrowsAsync<InvalidOperationException>(() => off.GetScanSessionAsync(created.ScanSessionId));
    }
}
