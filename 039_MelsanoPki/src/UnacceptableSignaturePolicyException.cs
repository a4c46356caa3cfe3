/*
 * Exception type that carries only a message string.
 */
using System;

namespace Melsano.Pki
{
	public class UnacceptableSignaturePolicyException : Exception
	{
		public UnacceptableSignaturePolicyException(string message) : base(message) {

		}
	}
}
