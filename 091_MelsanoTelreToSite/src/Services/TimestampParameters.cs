/*
 * Immutable record pairing a digest algorithm and value with raw request bytes.
 */
using Melsano.Pki;

namespace Melsano.TelreTo.Site.Services;

public record TimestampParameters(DigestAlgorithmAndValue Digest, byte[] Request);
