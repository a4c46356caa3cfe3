/*
 * Implements a signing key store on Google Cloud KMS: it creates keys, reads public keys, signs
 * precomputed hashes and destroys key versions, all inside the key ring named by the project,
 * location and key ring IDs in the config. Each operation builds a new KeyManagementServiceClient
 * through createClientAsync. That client authenticates with JSON credentials that getCredentials
 * decodes once and caches in a field. Key creation maps the requested RSA size or EC curve to
 * exactly one KMS algorithm, and signing wraps the hash in a KMS Digest that matches its hash
 * algorithm. KMS NotFound errors become KeyNotFoundException, and an existing key name becomes
 * KeyStoreException.
 */
using Google.Api.Gax.Grpc;
using Google.Cloud.Kms.V1;
using Google.Protobuf;
using Grpc.Core;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PublicKey = Melsano.Pki.PublicKey;

namespace Melsano.Amplia.Site.KeyStores;

public class GoogleKmsKeyStoreCsp: BaseKeyStoreCsp<GoogleKmsKeyParameters>
{
    /// <summary>
    /// Supplies the project, location and key ring IDs used in every resource name, plus UseHsm,
    /// the store name and the raw credentials string.
    /// </summary>
    private readonly GoogleKmsKeyStoreConfig config;

    /// <summary>
    /// Decoded JSON credentials, null until getCredentials succeeds once; after that, every client
    /// build reuses this value without reading the config again.
    /// </summary>
    private string credentials;

    public GoogleKmsKeyStoreCsp(GoogleKmsKeyStoreConfig config)
        : base(config.Name, null)
    {
        this.config = config;
    }


    #region Overrides

    protected override async Task<GoogleKmsKeyParameters> CreateRSAKeyAsync(string name, int size)
    {
        var algorithm = getRsaKeyVersionAlgorithm(size);
        return await createKeyAsync(name, algorithm);
    }

    protected override async Task<GoogleKmsKeyParameters> CreateECKeyAsync(string name, string curveOid)
    {
        var algorithm = getECKeyVersionAlgorithm(curveOid);
        return await createKeyAsync(name, algorithm);
    }

    protected override async Task<PublicKey> GetPublicKeyAsync(GoogleKmsKeyParameters keyParams)
    {
        KeyManagementServiceClient client = await createClientAsync();

        // The full resource path is project/location/key ring from the config plus the key ID and
        // version from the parameters, so both parameter fields must be set.
        var keyVersionName = new CryptoKeyVersionName(config.ProjectId, config.LocationId, config.KeyRingId, keyParams.KeyId, keyParams.KeyVersionId);
        try
        {
            var publicKey = await client.GetPublicKeyAsync(keyVersionName);

            // KMS returns the public key as PEM text, which PublicKey.Decode turns into the
            // library's key type.
            return PublicKey.Decode(publicKey.Pem);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.NotFound)
        {
            // Only NotFound is translated; any other RpcException status propagates unchanged.
            throw new KeyNotFoundException($"No KMS crypto key found for: {keyParams.KeyId} - {keyParams.KeyVersionId}");
        }
    }

    protected override async Task<byte[]> SignHashAsync(GoogleKmsKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken)
    {
        KeyManagementServiceClient client = await createClientAsync();

        var keyVersionName = new CryptoKeyVersionName(config.ProjectId, config.LocationId, config.KeyRingId, keyParams.KeyId, keyParams.KeyVersionId);
        // Built before the call so an unsupported hash algorithm throws NotSupportedException
        // without contacting KMS.
        var digest = createDigest(hashAlgorithm, hash);
        try
        {
            var result = await client.AsymmetricSignAsync(keyVersionName, digest, cancellationToken);

            return result.Signature.ToByteArray();
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.NotFound)
        {
            throw new KeyNotFoundException($"No KMS crypto key found for: {keyParams.KeyId} - {keyParams.KeyVersionId}");
        }
    }

    protected override async Task DeleteKeyAsync(GoogleKmsKeyParameters keyParams)
    {
        KeyManagementServiceClient client = await createClientAsync();

        var keyVersionName = new CryptoKeyVersionName(config.ProjectId, config.LocationId, config.KeyRingId, keyParams.KeyId, keyParams.KeyVersionId);
        try
        {
            // Acts on the single key version named by the parameters, not on the whole crypto key.
            await client.DestroyCryptoKeyVersionAsync(keyVersionName);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.NotFound)
        {
            throw new KeyNotFoundException($"No KMS crypto key found for: {keyParams.KeyId} - {keyParams.KeyVersionId}");
        }
    }

    protected override Task<GoogleKmsKeyParameters> NormalizeParametersAsync(GoogleKmsKeyParameters keyParams)
    {
        var result = base.NormalizeParametersAsync(keyParams);
        // Runs after the base normalization only to force credential decoding, so badly formed
        // credentials fail here with KeyStoreException; the decoded value is discarded.
        getCredentials();
        return result;
    }

    #endregion


    #region Helpers

    private async Task<GoogleKmsKeyParameters> createKeyAsync(string name, CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm algorithm)
    {
        KeyManagementServiceClient client = await createClientAsync();

        var keyRingName = new KeyRingName(config.ProjectId, config.LocationId, config.KeyRingId);
        // The key's purpose is asymmetric signing, and its version template fixes the algorithm
        // and whether KMS keeps the key material in an HSM or in software.
        var cryptoKey = new CryptoKey
        {
            Purpose = CryptoKey.Types.CryptoKeyPurpose.AsymmetricSign,
            VersionTemplate = new CryptoKeyVersionTemplate
            {
                ProtectionLevel = this.config.UseHsm ? ProtectionLevel.Hsm : ProtectionLevel.Software,
                Algorithm = algorithm
            }
        };

        try
        {
            // The name becomes the crypto key ID inside the key ring, so a second key with the
            // same name in that ring is rejected with AlreadyExists.
            _ = await client.CreateCryptoKeyAsync(keyRingName, name, cryptoKey);
        }
        catch (RpcException ex) when (ex.StatusCode == StatusCode.AlreadyExists)
        {
            throw new KeyStoreException($"Key name already exists: {name}", config.Name, ex);
        }

        // Only KeyId is set; the returned parameters carry no KeyVersionId.
        return new GoogleKmsKeyParameters
        {
            KeyId = name,
        };
    }

    private async Task<KeyManagementServiceClient> createClientAsync()
    {
        try
        {
            // A new builder and client are created on every call, each one authenticated with the
            // cached credentials string.
            var builder = new KeyManagementServiceClientBuilder
            {
                JsonCredentials = getCredentials(),
            };
            return await builder.BuildAsync();
        }
        catch (Exception ex)
        {
            // Any failure is wrapped, including the KeyStoreException that getCredentials throws,
            // which then appears as the inner exception.
            throw new KeyStoreException("Error creating KMS client", config.Name, ex);
        }
    }

    private string getCredentials()
    {
        if (credentials != null)
        {
            return credentials;
        }

        // A JSON text can't pass this step, because braces and quotes are not Base64 characters,
        // so FromBase64String throws and control falls through to the JSON check. A Base64 value
        // is accepted once it decodes, with no check that the decoded text is JSON.
        try
        {
            //Try to decode as Base64
            return credentials = Encoding.UTF8.GetString(Convert.FromBase64String(config.JsonCredentials));
        }
        catch
        {
            //Could not (it's not Base64?)
        }

        // Deserializing is only a validity test; its result is ignored, and the original string is
        // cached when it parses as JSON.
        try
        {
            //Try to see if config is already a JSON string
            JsonConvert.DeserializeObject(config.JsonCredentials);
            return credentials = config.JsonCredentials;
        }
        catch
        {
            //Could not (it's not a valid JSON?)
        }

        // Reached only when the value is neither decodable Base64 nor parseable JSON.
        throw new KeyStoreException("Could not decode Google KMS credentials", config.Name, null);
    }

    private CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm getRsaKeyVersionAlgorithm(int keySize)
    {
        // The digest comes from the program's default signature algorithm for that RSA size, and
        // KMS accepts only the three size and digest pairs below.
        var sigAlgorithm = CryptoUtil.GetSignatureAlgorithm(PKAlgorithm.RSA, keySize, null);
        // Example: size 2048 with a SHA-256 default yields RsaSignPkcs12048Sha256; size 3072, or
        // 2048 with any other digest, falls through to the exception.
        if (keySize == 2048 && sigAlgorithm.DigestAlgorithm == DigestAlgorithm.SHA256)
        {
            return CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm.RsaSignPkcs12048Sha256;
        }
        if (keySize == 4096 && sigAlgorithm.DigestAlgorithm == DigestAlgorithm.SHA256)
        {
            return CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm.RsaSignPkcs14096Sha256;
        }
        if (keySize == 4096 && sigAlgorithm.DigestAlgorithm == DigestAlgorithm.SHA512)
        {
            return CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm.RsaSignPkcs14096Sha512;
        }

        throw new NotSupportedException($"Google KMS RSA key size ({keySize}) not supported with digest algorithm: {sigAlgorithm.DigestAlgorithm}");
    }

    private CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm getECKeyVersionAlgorithm(string curveOid)
    {
        // Only P-256 and P-384 OIDs pass; any other OID throws here, before the digest lookup.
        var keySize = curveOid switch
        {
            CryptoUtil.SECT_OID_secp256r1 => 256,
            CryptoUtil.SECT_OID_secp384r1 => 384,
            _ => throw new NotSupportedException("Google KMS EC curve not supported: " + curveOid),
        };

        // The default digest must match the curve: SHA-256 for P-256 and SHA-384 for P-384,
        // otherwise the method throws.
        var sigAlgorithm = CryptoUtil.GetSignatureAlgorithm(PKAlgorithm.EC, keySize, null);
        if (curveOid == CryptoUtil.SECT_OID_secp256r1 && sigAlgorithm.DigestAlgorithm == DigestAlgorithm.SHA256)
        {
            return CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm.EcSignP256Sha256;
        }
        if (curveOid == CryptoUtil.SECT_OID_secp384r1 && sigAlgorithm.DigestAlgorithm == DigestAlgorithm.SHA384)
        {
            return CryptoKeyVersion.Types.CryptoKeyVersionAlgorithm.EcSignP384Sha384;
        }

        throw new NotSupportedException($"Google KMS EC curve ({curveOid}) not supported with digest algorithm: {sigAlgorithm.DigestAlgorithm}");
    }

    private Digest createDigest(HashAlgorithmName hashAlgorithm, byte[] hashValue)
    {
        // The hash bytes are copied into a protobuf ByteString; their length is not checked
        // against the algorithm here.
        var hashBytes = ByteString.CopyFrom(hashValue);
        if (hashAlgorithm == HashAlgorithmName.SHA256)
        {
            return new Digest
            {
                Sha256 = hashBytes,
            };
        }

        if (hashAlgorithm == HashAlgorithmName.SHA384)
        {
            return new Digest
            {
                Sha384 = hashBytes,
            };
        }

        if (hashAlgorithm == HashAlgorithmName.SHA512)
        {
            return new Digest
            {
                Sha512 = hashBytes,
            };
        }

        // Any hash algorithm other than SHA-256, SHA-384 or SHA-512, for example SHA-1, ends here.
        throw new NotSupportedException($"Google KMS Hash Algorithm not supported: {hashAlgorithm}");
    }

    #endregion
}
