using Melsano.Pki;
using Melsano.Signer.Site.Services.Hsm;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// A key kept in the HSM, used under its user's PIN: data is hashed here with the digest algorithm asked for and the
/// hash is signed by the HSM. Only signing is offered (verification takes the certificate's public key).
/// </summary>
public class HsmPrivateKey : IPrivateKey
{
    private readonly IHsmService hsmService;
    private readonly AuthenticationParameters authParams;
    private readonly KeyParameters keyParams;

    public HsmPrivateKey(IHsmService hsmService, AuthenticationParameters authParams, KeyParameters keyParams)
    {
        this.hsmService = hsmService;
        this.authParams = authParams;
        this.keyParams = keyParams;
    }

    public IEncryptionCsp GetEncryptionCsp() => throw new NotSupportedException();

    public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) => new HsmSignatureCsp(this, digestAlgorithm);

    private byte[] signHash(byte[] hash, DigestAlgorithm digestAlgorithm) => hsmService.SignHashAsync(authParams, keyParams, hash, digestAlgorithm).GetAwaiter().GetResult();

    private class HsmSignatureCsp : ISignatureCsp
    {
        private readonly HsmPrivateKey key;
        private readonly DigestAlgorithm digestAlgorithm;

        public HsmSignatureCsp(HsmPrivateKey key, DigestAlgorithm digestAlgorithm)
        {
            this.key = key;
            this.digestAlgorithm = digestAlgorithm;
        }

        public bool CanSign => true;

        public byte[] SignData(byte[] buffer) => SignHash(digestAlgorithm.ComputeHash(buffer));

        public byte[] SignData(Stream inputStream) => SignHash(digestAlgorithm.ComputeHash(inputStream));

        public byte[] SignData(byte[] buffer, int offset, int count) => SignHash(digestAlgorithm.ComputeHash(buffer, offset, count));

        public byte[] SignHash(byte[] hash) => key.signHash(hash, digestAlgorithm);

        public bool VerifyData(byte[] dataSigned, byte[] signature) => throw new NotSupportedException();

        public bool VerifyHash(byte[] hashSigned, byte[] signature) => throw new NotSupportedException();
    }
}
