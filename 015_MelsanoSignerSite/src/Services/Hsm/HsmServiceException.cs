/*
 * Exception for HSM failures, carrying a message and optionally the underlying cause.
 */
using System;

namespace Melsano.Signer.Site.Services.Hsm
{
	[Serializable]
	public class HsmServiceException : Exception
	{
		public HsmServiceException(string message) : base(message) { }

		public HsmServiceException(string message, Exception innerException) : base(message, innerException) { }
	}
}
