/*
 * Holds general settings for certificate formats, QR code links, UI switches and document
 * generation, and the extension class turns them into ready-to-use objects. Read these values
 * through the extensions, which apply the fallbacks: a blank gateway URL gives no URI, and an
 * empty format list gives the built-in defaults.
 */
namespace Melsano.Amplia.Site.Configuration;

using System.Globalization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.Services.Documents;

public class AppGeneralConfig
{
    #region Certificate Processing

    public string? QRCodeGatewayUrl { get; set; }
	public Api.CertificateFormats DefaultCertificateFormat { get; set; } = Api.CertificateFormats.PKIBrazil;
    public List<Api.CertificateFormats> CertificateFormats { get; set; } = null!;
	public string? SmsContextInfo { get; set; }

	#endregion

	#region UI

	public DocumentGenerators DocumentGenerator { get; set; }
    public bool HidePoweredBy { get; set; }
    public bool UseCustomStaticHomePage {  get; set; }

    #endregion

    #region Document Generation

    /// <summary>
    /// Passed to TZConvert, which accepts either a Windows or an IANA time zone id.
    /// </summary>
    public string DocumentTimeZone { get; set; } = "E. South America Standard Time";
    public string DocumentCulture { get; set; } = "pt-BR";
    public string? AdminEmailAddress { get; set; }

    #endregion
}

public static class AppGeneralConfigExtensions
{
	/// <summary>
	/// Blank or whitespace gives null; any other value must be absolute, because the Uri
	/// constructor throws on a relative string.
	/// </summary>
	public static Uri? GetQRCodeBaseUri(this AppGeneralConfig config) =>
		string.IsNullOrWhiteSpace(config.QRCodeGatewayUrl) ? null : new(config.QRCodeGatewayUrl);

    #region Certificate Processing

    public static List<Api.CertificateFormats> GetEnabledCertificateFormats(
        this AppGeneralConfig config)
    {
        // Both null and an empty list fall back to Constants.DefaultCertificateFormats, so the
        // result is never an empty configured list.
        return config.CertificateFormats != null && config.CertificateFormats.Any() ? config.CertificateFormats : Constants.DefaultCertificateFormats;
    }
    
    #endregion

    #region Document Generation

    public static TimeZoneInfo GetDocumentTimeZoneInfo(this AppGeneralConfig config) =>
        TimeZoneConverter.TZConvert.GetTimeZoneInfo(config.DocumentTimeZone);

    public static CultureInfo GetDocumentCultureInfo(this AppGeneralConfig config) =>
        CultureInfo.GetCultureInfo(config.DocumentCulture);

    #endregion
}
