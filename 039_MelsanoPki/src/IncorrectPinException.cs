using System;

namespace Melsano.Pki {
	/// <summary>
	/// Exception thrown when a PIN is incorrect.
	/// </summary>
	public class IncorrectPinException : Exception {

		/// <summary>
		/// Constructs the exception
		/// </summary>
		public IncorrectPinException() {
		}

		/// <summary>
		/// Gets the exception's message.
		/// </summary>
		public override string Message {
			get {
				// The message is fixed in Portuguese; it ignores any message a base constructor
				// could set.
				return "PIN incorreto";
			}
		}
	}
}
