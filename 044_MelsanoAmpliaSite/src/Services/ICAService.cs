/*
 * Exposes one CA's certificate, optionally with its key, and signs either raw data or an already
 * computed hash under a chosen digest algorithm, cancellably.
 */
using System.Threading;
using System.Threading.Tasks;

using Melsano.Pki;

namespace Melsano.Amplia.Site.Services
{
	public interface ICAService
	{
		Task<PKCertificate> GetCertificateAsync();
		Task<PKCertificateWithKey> GetCertificateWithKeyAsync();
		Task<byte[]> SignDataAsync(byte[] data, DigestAlgorithm digestAlgorithm, CancellationToken cancellationToken = default);
		Task<byte[]> SignHashAsync(byte[] hash, DigestAlgorithm digestAlgorithm, CancellationToken cancellationToken = default);
	}
}
