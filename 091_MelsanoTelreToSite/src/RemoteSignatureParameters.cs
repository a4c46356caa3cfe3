/*
 * Holds what a remote signer needs: the algorithm, the hash to sign and, when known, the original
 * data. The factory from data computes the hash with the algorithm's digest. The factory from a
 * hash leaves Data null, so callers must check Data before using it.
 */
using Melsano.Pki;

namespace Melsano.TelreTo.Site;

public class RemoteSignatureParameters {

  public SignatureAlgorithm SignatureAlgorithm { get; }
  public byte[] Data { get; }
  /// <summary>
  /// The hash of <see cref="Data"/> signed with <see cref="SignatureAlgorithm"/> 
  /// </summary>
  public byte[] Hash { get; }

  public static RemoteSignatureParameters CreateFromToSignData(byte[] toSignData, SignatureAlgorithm signatureAlgorithm) {
    return new RemoteSignatureParameters(signatureAlgorithm, toSignData, signatureAlgorithm.DigestAlgorithm.ComputeHash(toSignData));
  }

  public static RemoteSignatureParameters CreateFromToSignHash(byte[] toSignHash, SignatureAlgorithm signatureAlgorithm) {
    return new RemoteSignatureParameters(signatureAlgorithm, null, toSignHash);
  }

  private RemoteSignatureParameters(SignatureAlgorithm signatureAlgorithm, byte[] data, byte[] hash) {
    SignatureAlgorithm = signatureAlgorithm;
    Data = data;
    Hash = hash;
  }

}
