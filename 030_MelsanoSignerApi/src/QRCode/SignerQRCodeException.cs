/*
 * Exception thrown by QR code parsing, carrying a QRCodeErrors value naming the failure kind.
 */
using System;

namespace Melsano.Signer.Api.QRCode
{
	public class SignerQRCodeException : Exception
	{
		public QRCodeErrors Error { get; }

		public SignerQRCodeException(string message, QRCodeErrors error) : base(message)
		{
			Error = error;
		}
	}
}
