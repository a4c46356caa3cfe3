using System.Security.Cryptography;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.AspNetCore.DataProtection;
using Xunit;

namespace TelreTo.Tests;

// Blobs: the site stores blobs encrypted through EncryptedStreamService (AES-CTR under a key protected
// by ASP.NET Core data protection).
public class EncryptedBlobTests
{
    private static EncryptedStreamService newService() => new(new EphemeralDataProtectionProvider());

    [Fact]
    public async Task Encrypted_blob_reads_back_and_seeks()
    {
        var service = newService();
        var plain = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
        var encrypted = new MemoryStream();

        var (digest, written) = await service.CopyToEncryptedStreamAsync(new MemoryStream(plain), encrypted);

        Assert.Equal(plain.Length, written);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(plain)), digest, ignoreCase: true);
        // the service closes the destination when done; the stored bytes are read back from a copy
        var stored = encrypted.ToArray();
        Assert.NotEqual(plain, stored[^plain.Length..]);

        using var decrypted = await service.ReadFromEncryptedStreamAsync(new MemoryStream(stored));
        var read = new MemoryStream();
        await decrypted.CopyToAsync(read);
        Assert.Equal(plain, read.ToArray());

        decrypted.Seek(517, SeekOrigin.Begin);
        var tail = new byte[10];
        decrypted.ReadExactly(tail);
        Assert.Equal(plain.AsSpan(517, 10).ToArray(), tail);
    }

    [Fact]
    public async Task Plain_or_foreign_blobs_are_refused()
    {
        var encrypted = new MemoryStream();
        await newService().CopyToEncryptedStreamAsync(new MemoryStream(new byte[] { 1, 2, 3 }), encrypted);

        // another key ring cannot unprotect the content key
        await Assert.ThrowsAnyAsync<CryptographicException>(() => newService().ReadFromEncryptedStreamAsync(new MemoryStream(encrypted.ToArray())));

        await Assert.ThrowsAsync<Exception>(() => newService().ReadFromEncryptedStreamAsync(new MemoryStream(new byte[64])));
    }
}

// Video identification: the recorded MJPEG stream is cut into JPEG frames.
public class VideoFrameSplitterTests
{
    private static byte[] frame(byte fill) => new byte[]
    {
        0xFF, 0xD8,                         // SOI
        0xFF, 0xE0, 0x00, 0x04, 0xFF, 0xD9, // APP0 whose 2 data bytes look like EOI: skipped by length
        0xFF, 0xDA, 0x00, 0x02,             // SOS
        fill, 0xFF, 0x00, fill,             // entropy data with an escaped 0xFF
        0xFF, 0xD9                          // EOI
    };

    [Fact]
    public async Task Mjpeg_stream_is_split_into_jpeg_frames()
    {
        var first = frame(0x11);
        var second = frame(0x22);
        var stream = new MemoryStream(new byte[] { 0x01, 0x02 }.Concat(first).Concat(new byte[] { 0x03 }).Concat(second).ToArray());
        var frames = new List<BlobModel>();

        using var splitter = new MjepgStreamSplitter(new byte[5], stream, (blob, _) => { frames.Add(blob); return Task.CompletedTask; });
        await splitter.ProcessAsync(CancellationToken.None);

        Assert.Equal(2, frames.Count);
        Assert.Equal(first, frames[0].Content);
        Assert.Equal(second, frames[1].Content);
        Assert.All(frames, f => Assert.Equal("image/jpeg", f.ContentType));
    }

    [Fact]
    public async Task A_splitter_runs_once()
    {
        using var splitter = new MjepgStreamSplitter(new byte[8], new MemoryStream(), (_, _) => Task.CompletedTask);
        await splitter.ProcessAsync(CancellationToken.None);
        await Assert.ThrowsAsync<InvalidOperationException>(() => splitter.ProcessAsync(CancellationToken.None));
    }
}

// Biometrics: FaceTec match levels map to false-acceptance rates; levels outside 0..15 are refused.
public class FaceTecMatchLevelTests
{
    [Fact]
    public void Match_level_maps_to_false_acceptance_rate()
    {
        Assert.Equal(500, FaceTecMatchLevelConverter.ToFalseAcceptanceRate(3));
        Assert.Equal(125000000, FaceTecMatchLevelConverter.ToFalseAcceptanceRate(15));
        Assert.Throws<InvalidOperationException>(() => FaceTecMatchLevelConverter.ToFalseAcceptanceRate(16));
        Assert.Throws<InvalidOperationException>(() => FaceTecMatchLevelConverter.ToFalseAcceptanceRate(-1));
    }
}

// Bio session connections: a device's geolocation is kept only as plain decimals within range; an
// optional accuracy out of range is dropped, a required coordinate refuses the capture.
public class GeolocationCaptureTests
{
    private static Melsano.TelreTo.Site.ClientAppApi.Geolocation.GeolocationCaptureRequest capture(string lat, string lon, string acc = null)
        => new() { Latitude = lat, Longitude = lon, Accuracy = acc };

    [Fact]
    public void Capture_keeps_the_given_text_and_cuts_extra_decimals()
    {
        var data = GeolocationCaptureValidator.ValidateAndNormalize(capture("-23.5505199", "-46.63330940000000000001", "99999999"));

        Assert.Equal("-23.5505199", data.Latitude);
        Assert.Equal("-46.633309400000000", data.Longitude);
        Assert.Null(data.Accuracy);
    }

    [Theory]
    [InlineData("91", "0")]
    [InlineData("1e2", "0")]
    [InlineData("", "0")]
    [InlineData("0", "-180.5")]
    public void Bad_coordinates_are_refused(string lat, string lon)
    {
        var ex = Assert.Throws<Melsano.TelreTo.Site.Classes.ApiException>(() => GeolocationCaptureValidator.ValidateAndNormalize(capture(lat, lon)));
        Assert.Equal(ErrorCodesV2.InvalidValueForAttribute, ex.ErrorCode);
    }
}
