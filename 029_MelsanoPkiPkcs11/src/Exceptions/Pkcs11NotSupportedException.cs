/*
 * Subclasses NotSupportedException, so handlers catching that base type also catch this.
 */
using System;

namespace Melsano.Pki.Pkcs11.Exceptions {
	public class Pkcs11NotSupportedException : NotSupportedException {
		public Pkcs11NotSupportedException(string message) : base(message)
		{
		}
	}
}
