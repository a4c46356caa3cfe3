/*
 * Answers anonymous queries about this instance's capabilities. Key sizes and EC curves come from
 * the configuration of the default key store. Supported formats come from the formats enabled in
 * the app configuration, grouped by certificate kind through each format's formatter. Sample order
 * parameters come from a single formatter.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.KeyStores;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>This controller provides information about the system's main characteristics.</summary>
[AllowAnonymous]
[Route("api/system")]
public class SystemInfoController : Controller
{
    readonly IOptions<AmpliaConfig> ampliaConfigAccessor;
    readonly IOptions<AppGeneralConfig> appConfigAccessor;
    readonly IKeyStoreConfigurationProvider keyStoreConfigurationProvider;
    readonly ICertificateFormatterProvider certificateFormatterProvider;

    /// <summary>
    /// Class constructor
    /// </summary>
    public SystemInfoController(
        IOptions<AmpliaConfig> ampliaConfigAccessor,
        IOptions<AppGeneralConfig> appConfigAccessor,
        IKeyStoreConfigurationProvider keyStoreConfigurationProvider,
        ICertificateFormatterProvider certificateFormatterProvider
    )
    {
        this.ampliaConfigAccessor = ampliaConfigAccessor;
        this.appConfigAccessor = appConfigAccessor;
        this.keyStoreConfigurationProvider = keyStoreConfigurationProvider;
        this.certificateFormatterProvider = certificateFormatterProvider;
    }

    /// <summary>
    /// Gets the key sizes supported by this instance of Amplia.
    /// </summary>
    [HttpGet("supported-key-sizes")]
    public IEnumerable<int> GetSupportedKeySizes()
    {
        // The default key store name in the Amplia configuration selects which key store
        // configuration is reported; other key stores are not consulted.
        var keyStoreConfig = keyStoreConfigurationProvider.GetKeyStoreConfiguration(ampliaConfigAccessor.Value.DefaultKeyStore);
        return keyStoreConfig.EffectiveSupportedKeySizes;
    }

    /// <summary>
    /// Gets the EC curves supported by this instance of Amplia.
    /// </summary>
    [HttpGet("supported-curves")]
    public IEnumerable<string> GetSupportedCurves()
    {
        // Uses the same default key store lookup as the key sizes endpoint.
        var keyStoreConfig = keyStoreConfigurationProvider.GetKeyStoreConfiguration(ampliaConfigAccessor.Value.DefaultKeyStore);
        return keyStoreConfig.EffectiveSupportedCurves;
    }

    [HttpGet("supported-formats")]
    public Dictionary<CertificateKinds, List<CertificateFormats>> GetSupportedFormats()
    {
        // Get all formats enabled in the app configuration
        var result = new Dictionary<CertificateKinds, List<CertificateFormats>>();
        // The order of this list carries into each kind's list.
        List<CertificateFormats> enabledFormats = appConfigAccessor.Value.GetEnabledCertificateFormats();
        // Every kind is seeded with an empty list first, so kinds with no supporting format still
        // appear in the result.
        foreach (CertificateKinds kind in Enum.GetValues(typeof(CertificateKinds)))
        {
            result[kind] = new List<CertificateFormats>();
        }
        foreach (var format in enabledFormats)
        {
            ICertificateFormatter formatter = certificateFormatterProvider.GetCertificateFormatter(format);
            // Each enabled format is added to the list of every kind its formatter supports. A
            // format supporting two kinds appears under both, and a kind that no format supports
            // keeps its empty list.
            foreach(var kind in result)
            {
                if (formatter.SupportsKind(kind.Key))
                {
                    kind.Value.Add(format);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The format is bound from the route segment and resolved to its formatter, which builds the
    /// sample parameters.
    /// </summary>
    [HttpGet("sample-order-params/{format}")]
    public CertificateParameters GetSampleOrderParameters(CertificateFormats format)
    {
        return certificateFormatterProvider.GetCertificateFormatter(format).GetSampleOrderParameters();
    }
}
