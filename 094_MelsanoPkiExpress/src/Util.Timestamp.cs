using Melsano.Pki;
using Melsano.PkiExpress.Commands;

namespace Melsano.PkiExpress {

	/// <summary>
	/// The timestamp helpers of Util (apart, as they need the program's TimestampRequester).
	/// </summary>
	internal static partial class Util {

		/// <summary>
		/// The TSA given by -tsu, authenticated by -tsba (basic), -tstk (token) or the signing
		/// certificate when -tst is given.
		/// </summary>
		public static ITimestampRequester GetTimestampRequester(CommonOptions options) {
			if (string.IsNullOrEmpty(options.TsaUrl)) {
				throw new CommandException("The chosen policy requires a timestamp: give the TSA with --tsa-url", ReturnCodes.TimestampOptionsRequired);
			}
			if (!string.IsNullOrEmpty(options.TsaBasicAuth)) {
				var sep = options.TsaBasicAuth.IndexOf(':');
				if (sep < 0) {
					throw new BadSyntaxException("--tsa-basic-auth must be given as username:password");
				}
				return new TimestampRequester(options.TsaUrl, options.TsaBasicAuth.Substring(0, sep), options.TsaBasicAuth.Substring(sep + 1));
			}
			if (!string.IsNullOrEmpty(options.TsaToken)) {
				return new TimestampRequester(options.TsaUrl, options.TsaToken);
			}
			if (!string.IsNullOrEmpty(options.TsaSSLThumbprint)) {
				return new TimestampRequester(options.TsaUrl, GetCertificateWithKey(new CommonOptions { Pkcs12 = options.Pkcs12, Password = options.Password, Machine = options.Machine, Thumbprint = options.TsaSSLThumbprint }));
			}
			return new TimestampRequester(options.TsaUrl);
		}

		/// <summary>
		/// The TSA kept in a transfer file by a start-* command.
		/// </summary>
		public static ITimestampRequester GetTimestampRequester(TransferData transferData) {
			return GetTimestampRequester(new CommonOptions {
				TsaUrl = transferData.TsaUrl,
				TsaBasicAuth = transferData.TsaBasicAuth,
				TsaToken = transferData.TsaToken,
				TsaSSLThumbprint = transferData.TsaSSLThumbprint,
			});
		}
	}
}
