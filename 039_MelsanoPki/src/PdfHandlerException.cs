/*
 * Exception for PDF handling errors, optionally wrapping the underlying cause.
 */
using System;

namespace Melsano.Pki {
	public class PdfHandlerException : Exception {
		public PdfHandlerException(string message, Exception innerException) : base(message, innerException) { }
		public PdfHandlerException(string message) : base(message) { }
	}
}
