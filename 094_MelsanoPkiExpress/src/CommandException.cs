using Serilog;
using System;

namespace Melsano.PkiExpress {
	/// <summary>
	/// Exception used on any error during the command execution.
	/// </summary>
	class CommandException : Exception {

		/// <summary>
		/// Initializes a new instance of CommandException class.
		/// </summary>
		/// <param name="message">Message about the exception.</param>
		/// <param name="returnCode">Return code for this exception.</param>
		public CommandException(string message, ReturnCodes returnCode, Exception innerException = null) : base(message, innerException) {
			// The return code is fixed at construction and cannot change later, so whoever reports
			// the failure reads the value chosen where the exception was thrown.
			ReturnCode = returnCode;
		}

		/// <summary>
		/// Gets the return code for this exception.
		/// </summary>
		public ReturnCodes ReturnCode { get; private set; }

	}

}
