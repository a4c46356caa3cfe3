/*
 * Registers Google Cloud KMS as a key store type. It defines per-key parameters naming a key and
 * its version, and store-level configuration with credentials, project, key ring and location. The
 * store's root connection hands that configuration to a GoogleKmsKeyStoreCsp, which performs the
 * key operations.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Spa.Api;

namespace Melsano.Amplia.Site.KeyStores;

public class GoogleKmsKeyParameters : KeyStoreParameters {

    public override KeyStoreTypes Type => KeyStoreTypes.GOOGLE_KMS;

    public string KeyId { get; set; }

    /// <summary>
    /// Keys whose version is never set refer to version "1".
    /// </summary>
    public string KeyVersionId { get; set; } = "1";
}

public class GoogleKmsKeyStoreConfig : KeyStoreConfig {
    public override KeyStoreTypes Type => KeyStoreTypes.GOOGLE_KMS;

    public override List<int> DefaultSupportedKeySizes { get; } = new List<int> { 2048, 4096 };

    public override List<string> DefaultSupportedCurves { get; } = new List<string> { "1.2.840.10045.3.1.7", "1.3.132.0.34" };

    public string JsonCredentials { get; set; }
    public string ProjectId { get; set; }
    public string KeyRingId { get; set; }
    public string LocationId { get; set; }
    /// <summary>
    /// HSM protection is requested unless the configuration turns it off.
    /// </summary>
    public bool UseHsm { get; set; } = true;

    public GoogleKmsKeyStoreConfig(string name) : base(name) { }
}

public class GoogleKmsKeyStore : BaseKeyStore<GoogleKmsKeyStoreConfig> {

    public override bool SupportsKeyDeletion => true;

    public override Task<IKeyStoreCsp> ConnectRootAsync() {
        return Task.FromResult<IKeyStoreCsp>(new GoogleKmsKeyStoreCsp(Config));
    }

}
