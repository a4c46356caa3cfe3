using System;

namespace Melsano.WebPkiApp
{
	/// <summary>
	/// Exception thrown when AuthorizeAsync tried to run in foreground 
	/// </summary>
	class AuthorizeInForegroundException : Exception
	{
		/// <summary>
		/// Carries no message or inner exception; callers match on the type alone.
		/// </summary>
		public AuthorizeInForegroundException() { }
	}
}
