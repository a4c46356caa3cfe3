namespace Melsano.PkiExpress {
	/// <summary>
	/// Always carries ReturnCodes.BadSyntax; the parameterless form leaves the message empty, so
	/// callers cannot rely on it for text.
	/// </summary>
	class BadSyntaxException : CommandException {

		/// <summary>
		/// Initializes a new instance of BadSyntaxException class.
		/// </summary>
		public BadSyntaxException() : base(string.Empty, ReturnCodes.BadSyntax) {
		}

		/// <summary>
		/// Initializes a new instance of BadSyntaxException class.
		/// </summary>
		public BadSyntaxException(string message) : base(message, ReturnCodes.BadSyntax) {
		}

	}

}
