/*
 * Wraps one CA's key and certificate. Signing hashes the data with the given digest algorithm and
 * hands the hash to the key store along with the stored key parameters. The certificate bytes are
 * decoded on first access and then reused. Because it implements IPrivateKey, it passes itself as
 * the key to PKCertificateWithKey and to CASignatureCsp, which route signing back through
 * SignHashAsync.
 */
using Melsano.Amplia.Site.KeyStores;
using Melsano.Pki;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Signs data or hashes with the CA key
/// </summary>
public class CAService : ICAService, IPrivateKey
{
    private readonly IKeyStore keyStore;
    private readonly KeyStoreParameters keyParams;
    private readonly byte[] certificate;
    private PKCertificate _certificate;


    protected PKCertificate Certificate
    {
        get
        {
            // Decoding is deferred until the certificate is first needed, and the result is kept
            // in the backing field for later reads.
            if (this._certificate == null)
            {
                this._certificate = PKCertificate.Decode(this.certificate);
            }
            return this._certificate;
        }
    }


    public CAService(IKeyStore keyStore, KeyStoreParameters keyParams, byte[] certificate)
    {
        this.keyStore = keyStore;
        this.keyParams = keyParams;
        this.certificate = certificate;
    }

    public Task<PKCertificate> GetCertificateAsync() => Task.FromResult(this.Certificate);


    public async Task<byte[]> SignDataAsync(byte[] data, DigestAlgorithm digestAlgorithm, System.Threading.CancellationToken cancellationToken = default)
    {
        return await SignHashAsync(digestAlgorithm.ComputeHash(data), digestAlgorithm, cancellationToken);
    }

    public async Task<byte[]> SignHashAsync(byte[] hash, DigestAlgorithm digestAlgorithm, System.Threading.CancellationToken cancellationToken = default)
    {
        return await keyStore.SignHashAsync(keyParams, hash, digestAlgorithm.HashAlgorithmName, cancellationToken);
    }   




    public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
    {
        return new CASignatureCsp(this, digestAlgorithm);
    }



    public async Task<PKCertificateWithKey> GetCertificateWithKeyAsync()
    {
        var cert = await GetCertificateAsync();
        return new PKCertificateWithKey(cert, this);
    }

    public IEncryptionCsp GetEncryptionCsp()
    {
        // Only signing is offered; asking for an encryption provider always throws
        // NotSupportedException.
        throw new System.NotSupportedException();
    } 
}
