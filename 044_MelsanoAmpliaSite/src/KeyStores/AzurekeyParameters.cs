/*
 * Holds the identifiers of an Azure Key Vault key, and classifies it as RSA or EC from its Kty
 * string.
 */
using System;
using Azure.Security.KeyVault.Keys;
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.KeyStores;

public class AzureKeyParameters : KeyStoreParameters
{
    public override KeyStoreTypes Type => KeyStoreTypes.AzureKeyVault;
    public string Kid { get; set; }
    public string KeyName { get; set; }
    public string Kty { get; set; }
    public string CurveName { get; set; }

    /// <summary>
    /// A null or empty Kty counts as RSA, and IsRSA and IsEC are never both true.
    /// </summary>
    internal bool IsRSA => string.IsNullOrEmpty(Kty) || Kty == KeyType.Rsa.ToString() || Kty == KeyType.RsaHsm.ToString();
    internal bool IsEC => Kty == KeyType.Ec.ToString() || Kty == KeyType.EcHsm.ToString();
}
