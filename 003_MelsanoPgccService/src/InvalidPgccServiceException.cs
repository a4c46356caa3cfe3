using System;

namespace Melsano.PgccService
{
	/// <summary>
	/// Thrown when trying to resolve an <see cref="IPgccService"/> that was not
	/// registered.
	/// </summary>
	public class InvalidPgccServiceException : Exception
	{
		public string PgccServiceName { get; }

		/// <summary>
		/// PgccServiceFactory raises this when the options resolved for the name have no Type.
		/// </summary>
		internal InvalidPgccServiceException(string pgccName)
			: base("Invalid PgccService: '" + pgccName + "'")
		{
			PgccServiceName = pgccName;
		}
	}
}
