using Dinamo.Hsm;
using Melsano.Pki;
using Melsano.Pki.Dinamo;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Services.Hsm;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Classes.Hsm;

/// <summary>
/// Helpers of the Dinamo HSM services: new user and key names, the module's algorithms (the PKI add-on's maps) and
/// the error a failed module call becomes.
/// </summary>
public static class DinamoUtil
{
	/// <summary>
	/// A new HSM user (partition) name.
	/// </summary>
	public static string GenerateUserId() => Guid.NewGuid().ToString("N");

	/// <summary>
	/// A new key name within a user's partition.
	/// </summary>
	public static string GenerateKeyId() => Guid.NewGuid().ToString("N");

	public static DinamoClient.KEY_ALG GetRsaAlgorithm(int keySize) => PkiDinamoUtil.GetRsaAlgorithm(keySize);

	public static DinamoClient.HASH_ALG GetHashAlgorithm(DigestAlgorithm hashAlgorithm) => PkiDinamoUtil.GetHashAlgorithm(hashAlgorithm);

	/// <summary>
	/// Logs the module's error and gives the HSM service error to throw, with the module's error inside.
	/// </summary>
	public static Exception HandleException(string message, Exception ex, ExceptionBuilder exceptionBuilder, Microsoft.Extensions.Logging.ILogger logger)
	{
		logger.LogError(ex, "{Message} (HSM error {ErrorCode})", message, (ex as DinamoException)?.ErrorCode);
		return new HsmServiceException(message, ex);
	}
}
