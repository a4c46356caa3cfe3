/*
 * Adapts a key held by a remote signing service to the PKI library's private-key interface, so
 * signatures are made without local key material. AmpliaKey hands out only signature CSPs, each
 * bound to one digest algorithm, and refuses encryption. AmpliaKeyCsp hashes data locally and
 * sends only the hash and the key id to the service. It verifies signatures locally against the
 * stored public key.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.Pki;

namespace Melsano.Psc.Site.Classes;

public class AmpliaKey : IPrivateKey
{
	private readonly IAmpliaService amplia;
	private readonly Guid keyId;
	private readonly PublicKey publicKey;

	public AmpliaKey(IAmpliaService amplia, Guid keyId, PublicKey publicKey)
	{
		this.amplia = amplia;
		this.keyId = keyId;
		this.publicKey = publicKey;
	}

	public IEncryptionCsp GetEncryptionCsp()
	{
		throw new NotSupportedException("Encryption is not supported by this key");
	}

	public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
	{
		return new AmpliaKeyCsp(this.amplia, this.keyId, publicKey, digestAlgorithm);
	}
}

public class AmpliaKeyCsp : ISignatureCsp
{
	private readonly IAmpliaService amplia;
	private readonly Guid keyId;
	private readonly PublicKey publicKey;
	private readonly DigestAlgorithm digestAlgorithm;

	public AmpliaKeyCsp(IAmpliaService amplia, Guid keyId, PublicKey publicKey, DigestAlgorithm digestAlgorithm)
	{
		this.amplia = amplia;
		this.keyId = keyId;
		this.publicKey = publicKey;
		this.digestAlgorithm = digestAlgorithm;
	}
	public bool CanSign => true;

	public byte[] SignHash(byte[] hash)
	{
		// Runs the async service call on the thread pool and blocks until it finishes, so the
		// synchronous interface is met. The digest is mapped first, so an unsupported algorithm
		// throws before any remote call.
		return Task.Run(() => this.amplia.SignHashWithKeyAsync(this.keyId, null, hash, getAmpliaDigestAlgorithm(this.digestAlgorithm))).GetAwaiter().GetResult();
	}

	public bool VerifyHash(byte[] hashSigned, byte[] signature)
	{
		// Verification needs no service call: it builds a local CSP from the public key's
		// algorithm and this CSP's digest algorithm.
		var csp = this.publicKey.Algorithm.GetSignatureAlgorithm(digestAlgorithm).GetCsp(this.publicKey);
		return csp.VerifyHash(hashSigned, signature);
	}

	/// <summary>
	/// Maps only SHA-1, SHA-256, SHA-384 and SHA-512; any other library digest throws
	/// NotSupportedException.
	/// </summary>
	private DigestAlgorithms getAmpliaDigestAlgorithm(DigestAlgorithm digestAlg)
	{
		if (digestAlg == DigestAlgorithm.SHA1) {
			return DigestAlgorithms.SHA1;
		} else if (digestAlg == DigestAlgorithm.SHA256) {
			return DigestAlgorithms.SHA256;
		} else if (digestAlg == DigestAlgorithm.SHA384) {
			return DigestAlgorithms.SHA384;
		} else if (digestAlg == DigestAlgorithm.SHA512) {
			return DigestAlgorithms.SHA512;
		} else {
			throw new NotSupportedException($"Unsupported digest algorithm: {digestAlg}");
		}
	}

	/// <summary>
	/// Each SignData overload hashes with the digest given to the constructor, so the hash sent
	/// always matches the algorithm named in the request.
	/// </summary>
	public byte[] SignData(byte[] buffer)
	{
		return this.SignHash(this.digestAlgorithm.ComputeHash(buffer));
	}

	public byte[] SignData(System.IO.Stream inputStream)
	{
		return this.SignHash(this.digestAlgorithm.ComputeHash(inputStream));
	}

	public byte[] SignData(byte[] buffer, int offset, int count)
	{
		return this.SignHash(this.digestAlgorithm.ComputeHash(buffer, offset, count));
	}

	public bool VerifyData(byte[] dataSigned, byte[] signature)
	{
		return this.VerifyHash(this.digestAlgorithm.ComputeHash(dataSigned), signature);
	}
}
