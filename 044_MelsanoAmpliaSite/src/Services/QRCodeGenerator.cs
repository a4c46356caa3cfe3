using Melsano.Amplia.Site.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using QRCoder;


namespace Melsano.Amplia.Site.Services;


/// <summary>
/// Builds the issue-certificate URL for a secret and renders it as a PNG QR code image.
/// </summary>
public class QRCodeGenerator : IQRCodeGenerator {

    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IOptions<GeneralConfig> generalConfig;


    public QRCodeGenerator(IOptions<AppGeneralConfig> appGeneralConfig, IOptions<GeneralConfig> generalConfig) {
        this.appGeneralConfig = appGeneralConfig;
        this.generalConfig = generalConfig;
    }


    public string GenerateIssueCertificateCodeData(string secret) {
        // The configured QR code base URI takes precedence, and the site URI is the fallback.
        var baseUri = appGeneralConfig.Value.GetQRCodeBaseUri() ?? generalConfig.Value.GetSiteUri();
        // Resolved as a relative URI: a base path ending in "/app/" yields "/app/ic/1/{secret}",
        // while "/app" without the slash yields "/ic/1/{secret}".
        var uri = new Uri(baseUri, $"ic/1/{secret}");
        return uri.AbsoluteUri;
    }


    public byte[] GenerateIssueCertificateCodeImage(string secret) {
        var codeData = GenerateIssueCertificateCodeData(secret);
        // Uses error correction level M.
        return generateQRCodeImage(codeData, QRCoder.QRCodeGenerator.ECCLevel.M);
    }


    private static byte[] generateQRCodeImage(string codeData, QRCoder.QRCodeGenerator.ECCLevel eccLevel) {
        // All three QRCoder objects are disposed once the PNG bytes are produced.
        using var qrGenerator = new QRCoder.QRCodeGenerator();
        using var qrCodeData = qrGenerator.CreateQrCode(codeData, eccLevel);
        using var pngByteQRCode = new PngByteQRCode(qrCodeData);
        return pngByteQRCode.GetGraphic(10);  // pixelsPerModule
    }
}
