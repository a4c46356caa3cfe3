/*
 * Exception that carries only a message string, with no inner exception.
 */
using System;

namespace Melsano.Pki.Pkcs11.Exceptions {
	public class Pkcs11KeyNotFoundException : Exception {

		public Pkcs11KeyNotFoundException(string message) : base(message)
		{
		}
	}
}
