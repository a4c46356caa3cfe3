using System;

namespace Melsano.CrossAuthenticator
{
	/// <summary>
	/// General exception used by the CrossAuthenticator library
	/// </summary>
	public class CrossAuthenticatorException : Exception
	{
		#region Constructors and Destructors

		/// <summary>
		/// Thrown when an algorithm name or OTP type has no supported handler.
		/// </summary>
		public CrossAuthenticatorException(string message) : base(message)
		{
		}

		#endregion
	}
}
