/*
 * Configures an Azure Key Vault key store. The config carries the vault endpoint, tenant, app id
 * with either an app key or a certificate thumbprint, HSM and managed-identity flags, and the
 * default key sizes and curves. The store passes this config, an HTTP client factory and an Azure
 * credential factory to a new AzureKeyVaultStoreCsp, which does the vault work.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Azure.Core;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Pki;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.KeyStores;

public class AzureKeyVaultConfig : KeyStoreConfig
{
    public override KeyStoreTypes Type => KeyStoreTypes.AzureKeyVault;
    public string Endpoint { get; set; }
    public string AppId { get; set; }
    public string AppKey { get; set; }
    public string CertThumb { get; set; }
    public string TenantId { get; set; }
    public bool UseHsm { get; set; } = true;
    public bool UseManagedIdentity { get; set; }

    /// <summary>
    /// Each read builds a fresh list, so changes made by a caller never persist; 3072 is not among
    /// the defaults.
    /// </summary>
    public override System.Collections.Generic.List<int> DefaultSupportedKeySizes { get => new System.Collections.Generic.List<int>() { 2048, 4096 }; }
    public override System.Collections.Generic.List<string> DefaultSupportedCurves { get => new System.Collections.Generic.List<string>() {
        "1.2.840.10045.3.1.7", // P-256
        "1.3.132.0.10",        // secp256k1
        "1.3.132.0.34",        // P-384
        "1.3.132.0.35"         // P-521
        }; }

    public AzureKeyVaultConfig(string name) : base(name) { }
}

public class AzureKeyVaultStore : BaseKeyStore<AzureKeyVaultConfig>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IAzureCredentialFactory credentialFactory;

    public AzureKeyVaultStore(IHttpClientFactory httpClientFactory, IAzureCredentialFactory credentialFactory)
    {
        this.httpClientFactory = httpClientFactory;
        this.credentialFactory = credentialFactory;
    }

    public override bool SupportsKeyDeletion => true;

    /// <summary>
    /// Completes at once, and a new CSP is created on every call.
    /// </summary>
    public override Task<IKeyStoreCsp> ConnectRootAsync()
    {
        return Task.FromResult<IKeyStoreCsp>(new AzureKeyVaultStoreCsp(Config, httpClientFactory, credentialFactory));
    }
}
