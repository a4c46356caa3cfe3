/*
 * Provides an AWS KMS–backed store for asymmetric signing keys. AmazonKmsKeyStore hands out an
 * AmazonKmsKeyStoreCsp built from its config and logger. The CSP maps a requested RSA size or EC
 * curve OID to a KMS key spec, creates a SIGN_VERIFY key, aliases it, and returns parameters
 * holding the key id, alias and key type. Later calls use that stored KeyId to fetch the public
 * key, sign a precomputed digest, or schedule deletion. Each operation builds its own client from
 * the configured access key, secret key and region, and disposes it when the call ends.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.KeyManagementService;
using Amazon.KeyManagementService.Model;
using Amazon.Runtime;
using Melsano.Amplia.Api;
using Melsano.Pki;
using LSP = Melsano.Spa.Engine;
using Microsoft.Extensions.Logging;

using ILogger = Microsoft.Extensions.Logging.ILogger;
namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Per-key record: KeyId addresses the key in every KMS call, Alias is only used at creation and in
/// log text, and KeyType picks the RSA or ECDSA signing algorithm family.
/// </summary>
public class AmazonKmsKeyParameters : KeyStoreParameters
{
    public override KeyStoreTypes Type => KeyStoreTypes.AmazonKms;
    public string KeyId { get; set; }
    public string Alias { get; set; }
    public KeyTypes KeyType { get; set; }
}

/// <summary>
/// Holds the credentials and region used to build each KMS client; the default sizes and curves are
/// exactly the values the CSP's spec switches accept, so anything else throws NotSupportedException
/// at key creation.
/// </summary>
public class AmazonKmsKeyStoreConfig : KeyStoreConfig
{
    public override KeyStoreTypes Type => KeyStoreTypes.AmazonKms;
    public string AccessKey { get; set; }
    public string SecretKey { get; set; }
    public string Region { get; set; }

    /// <summary>
    /// The initializer runs once per config instance, so every read returns the same list object
    /// and changes to it persist.
    /// </summary>
    public override List<int> DefaultSupportedKeySizes { get; } = new() { 2048, 3072, 4096 };

    public override List<string> DefaultSupportedCurves { get; } = new()
    {
        "1.2.840.10045.3.1.7", // P-256
        "1.3.132.0.10",        // secp256k1
        "1.3.132.0.34",        // P-384
        "1.3.132.0.35",        // P-521
    };

    public AmazonKmsKeyStoreConfig(string name) : base(name) { }
}

public class AmazonKmsKeyStore : BaseKeyStore<AmazonKmsKeyStoreConfig>
{
    private readonly ILogger<AmazonKmsKeyStore> logger;

    public AmazonKmsKeyStore(ILogger<AmazonKmsKeyStore> logger)
    {
        this.logger = logger;
    }

    public override bool SupportsKeyDeletion => true;

    /// <summary>
    /// No network work happens here; the CSP captures the current Config and the shared logger.
    /// </summary>
    public override Task<IKeyStoreCsp> ConnectRootAsync()
    {
        return Task.FromResult<IKeyStoreCsp>(new AmazonKmsKeyStoreCsp(Config, logger));
    }
}

public class AmazonKmsKeyStoreCsp : BaseKeyStoreCsp<AmazonKmsKeyParameters>
{
    private readonly AmazonKmsKeyStoreConfig config;
    private readonly ILogger logger;

    public AmazonKmsKeyStoreCsp(AmazonKmsKeyStoreConfig config, ILogger logger)
        : base(config.Name, null)
    {
        this.config = config;
        this.logger = logger;
    }

    protected override async Task<AmazonKmsKeyParameters> CreateRSAKeyAsync(string name, int size)
    {
        // The size is mapped before createKeyAsync runs, so an unsupported size such as 1024
        // throws before any client is created.
        return await createKeyAsync(name, KeyTypes.RSA, getRsaKeySpec(size));
    }

    protected override async Task<AmazonKmsKeyParameters> CreateECKeyAsync(string name, string curveOid)
    {
        return await createKeyAsync(name, KeyTypes.EC, getECKeySpec(curveOid));
    }

    protected override async Task<PublicKey> GetPublicKeyAsync(AmazonKmsKeyParameters keyParams)
    {
        using var client = createClient();
        var resp = await client.GetPublicKeyAsync(new GetPublicKeyRequest
        {
            KeyId = keyParams.KeyId
        });
        // KMS returns the public key as DER-encoded SubjectPublicKeyInfo, which is copied out of
        // the response stream and parsed.
        return PublicKey.Decode(resp.PublicKey.ToArray());
    }

    protected override async Task<byte[]> SignHashAsync(
        AmazonKmsKeyParameters keyParams,
        byte[] hash,
        System.Security.Cryptography.HashAlgorithmName hashAlgorithm,
        System.Threading.CancellationToken cancellationToken)
    {
        using var client = createClient();
        // The request's Message is a stream, so the hash is wrapped in one; with MessageType
        // DIGEST, KMS signs it as-is without hashing again, so the caller must pass a finished
        // hash, e.g. 32 bytes for SHA256.
        using var digest = new System.IO.MemoryStream(hash);
        var resp = await client.SignAsync(new Amazon.KeyManagementService.Model.SignRequest
        {
            KeyId = keyParams.KeyId,
            SigningAlgorithm = getSigningAlgorithmSpec(keyParams.KeyType, hashAlgorithm),
            Message = digest,
            MessageType = Amazon.KeyManagementService.MessageType.DIGEST
        }, cancellationToken);

        // For ECDSA keys KMS returns a DER-encoded signature; RSA signatures come back as raw
        // bytes.
        return resp.Signature.ToArray();
    }

    protected override async Task DeleteKeyAsync(AmazonKmsKeyParameters keyParams)
    {
        using var client = createClient();
        var resp = await client.ScheduleKeyDeletionAsync(new ScheduleKeyDeletionRequest
        {
            KeyId = keyParams.KeyId,
            PendingWindowInDays = 7, // best practice, 7 is the minimum allowed value
        });

        // KMS reports when the pending window ends, and that date is logged.
        logger.LogInformation($"{keyParams.KeyType} Key ({keyParams.Alias} | {keyParams.KeyId}) deletion scheduled to {resp.DeletionDate}");
    }

    // AWS KMS supports only 2048, 3072, 4096 RSA keys
    // https://docs.aws.amazon.com/kms/latest/developerguide/asymmetric-key-specs.html
    private async Task<AmazonKmsKeyParameters> createKeyAsync(string alias, KeyTypes keyType, KeySpec keySpec)
    {
        using var client = createClient();

        // AWS_KMS origin makes KMS generate the key material, and SIGN_VERIFY restricts the key to
        // signing and verification.
        var createResponse = await client.CreateKeyAsync(new CreateKeyRequest
        {
            KeySpec = keySpec,
            KeyUsage = KeyUsageType.SIGN_VERIFY,
            Origin = OriginType.AWS_KMS
        });

        // The name gets the required "alias/" prefix, e.g. "ca-root" becomes "alias/ca-root",
        // while the returned Alias keeps the bare name; KMS rejects an alias name that already
        // exists.
        var aliasResponse = await client.CreateAliasAsync(new CreateAliasRequest
        {
            AliasName = "alias/" + alias,
            TargetKeyId = createResponse.KeyMetadata.KeyId
        });

        return new AmazonKmsKeyParameters()
        {
            Alias = alias,
            KeyId = createResponse.KeyMetadata.KeyId,
            KeyType = keyType
        };
    }

    private AmazonKeyManagementServiceClient createClient()
    {
        // Credentials and client are rebuilt on each call, and Region is a system name such as
        // "us-east-1".
        var credentials = new BasicAWSCredentials(config.AccessKey, config.SecretKey);
        return new AmazonKeyManagementServiceClient(credentials, Amazon.RegionEndpoint.GetBySystemName(config.Region));
    }

    // https://docs.aws.amazon.com/kms/latest/developerguide/asymmetric-key-specs.html
    private KeySpec getRsaKeySpec(int keySize)
    {
        // Sizes map one-to-one onto KMS specs, e.g. 3072 becomes RSA_3072; any other size throws.
        switch (keySize)
        {
            case 2048: return KeySpec.RSA_2048;
            case 3072: return KeySpec.RSA_3072;
            case 4096: return KeySpec.RSA_4096;
            default: throw new NotSupportedException($"Amazon KMS RSA key size not supported: {keySize}");
        }
    }

    // https://docs.aws.amazon.com/kms/latest/developerguide/asymmetric-key-specs.html
    private KeySpec getECKeySpec(string curveOid)
    {
        // Only the four curve OIDs listed in the config defaults are accepted; any other OID
        // throws.
        switch (curveOid)
        {
            case "1.2.840.10045.3.1.7": return KeySpec.ECC_NIST_P256;    // P-256
            case "1.3.132.0.10":         return KeySpec.ECC_SECG_P256K1;  // secp256k1
            case "1.3.132.0.34":         return KeySpec.ECC_NIST_P384;    // P-384
            case "1.3.132.0.35":         return KeySpec.ECC_NIST_P521;    // P-521
            default: throw new NotSupportedException($"Amazon KMS EC curve not supported: {curveOid}");
        }
    }

    // Pra RSA - https://docs.aws.amazon.com/kms/latest/developerguide/asymmetric-key-specs.html#key-spec-rsa
    // Pra ECDSA - https://docs.aws.amazon.com/kms/latest/developerguide/asymmetric-key-specs.html#key-spec-ecc
    private SigningAlgorithmSpec getSigningAlgorithmSpec(KeyTypes keyType, System.Security.Cryptography.HashAlgorithmName hashAlgorithm)
    {
        // Key type and hash together select the algorithm; RSA keys always use PKCS#1 v1.5
        // padding, and e.g. an EC key with SHA384 yields ECDSA_SHA_384.
        if (keyType == KeyTypes.RSA)
        {
            if (hashAlgorithm == System.Security.Cryptography.HashAlgorithmName.SHA256)
                return SigningAlgorithmSpec.RSASSA_PKCS1_V1_5_SHA_256;
            if (hashAlgorithm == System.Security.Cryptography.HashAlgorithmName.SHA384)
                return SigningAlgorithmSpec.RSASSA_PKCS1_V1_5_SHA_384;
            if (hashAlgorithm == System.Security.Cryptography.HashAlgorithmName.SHA512)
                return SigningAlgorithmSpec.RSASSA_PKCS1_V1_5_SHA_512;
        }
        else if (keyType == KeyTypes.EC)
        {
            if (hashAlgorithm == System.Security.Cryptography.HashAlgorithmName.SHA256)
                return SigningAlgorithmSpec.ECDSA_SHA_256;
            if (hashAlgorithm == System.Security.Cryptography.HashAlgorithmName.SHA384)
                return SigningAlgorithmSpec.ECDSA_SHA_384;
            if (hashAlgorithm == System.Security.Cryptography.HashAlgorithmName.SHA512)
                return SigningAlgorithmSpec.ECDSA_SHA_512;
        }

        // Reached for any other hash, e.g. SHA1, or for a key type that is neither RSA nor EC.
        throw new NotSupportedException($"Amazon KMS Hash Algorithm not supported: {hashAlgorithm}");
    }
}
