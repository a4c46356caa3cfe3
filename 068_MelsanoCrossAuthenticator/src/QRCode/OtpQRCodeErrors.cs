/*
 * Reasons an otpauth URI can fail to parse, carried by OtpQRCodeException in its Error property;
 * Unknown is used when no reason is given.
 */
using System;

namespace Melsano.CrossAuthenticator.QRCode
{
	public enum OtpQRCodeErrors
	{
		Unknown,
		// Uri doesn’t start with “otpauth://”
		BadScheme,
		BadUri,
		UnknownType,
		MissingParameter,
		MismatchParameters,
	}

	public class OtpQRCodeException : Exception
	{
		public OtpQRCodeErrors Error { get; }

		public OtpQRCodeException(string message, OtpQRCodeErrors error = OtpQRCodeErrors.Unknown) : base(message) => Error = error;
	}
}
