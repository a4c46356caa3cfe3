using System.IO;
using Melsano.Pki;

namespace Melsano.Signer.Site.Business.CloudCertificates;

/// <summary>
/// The signing side of a Cloudhub-held key: data is hashed here with the digest algorithm asked
/// for, and the hash is signed remotely through the key (which checks what comes back against the
/// certificate's public key). Verification uses the public key only.
/// </summary>
public class CloudhubSignatureCsp : ISignatureCsp {
    private readonly CloudhubPrivateKey privateKey;
    private readonly DigestAlgorithm digestAlgorithm;

    public CloudhubSignatureCsp(CloudhubPrivateKey privateKey, DigestAlgorithm digestAlgorithm) {
        this.privateKey = privateKey;
        this.digestAlgorithm = digestAlgorithm;
    }

    public bool CanSign => true;

    public byte[] SignData(byte[] buffer) => SignHash(digestAlgorithm.ComputeHash(buffer));

    public byte[] SignData(Stream inputStream) => SignHash(digestAlgorithm.ComputeHash(inputStream));

    public byte[] SignData(byte[] buffer, int offset, int count) => SignHash(digestAlgorithm.ComputeHash(buffer, offset, count));

    public byte[] SignHash(byte[] hash) => privateKey.SignHashAsync(hash, digestAlgorithm).GetAwaiter().GetResult();

    public bool VerifyData(byte[] dataSigned, byte[] signature) => VerifyHash(digestAlgorithm.ComputeHash(dataSigned), signature);

    public bool VerifyHash(byte[] hashSigned, byte[] signature) => privateKey.VerifyHash(hashSigned, signature, digestAlgorithm);
}
