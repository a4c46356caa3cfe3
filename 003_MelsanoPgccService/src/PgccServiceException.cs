using System;

namespace Melsano.PgccService
{
	/// <summary>
	/// Base exception type for operations that failed related to a specific user.
	/// </summary>
	public abstract class PgccServiceException : Exception
	{
		public string PgccService { get; }

		public string ProviderType { get; }

		/// <summary>
		/// This is the same Guid PgccService logs for the call, so a caught exception can be
		/// matched to its log lines.
		/// </summary>
		public Guid OperationId { get; }

		/// <summary>
		/// Each subclass reads the CPF from its own request; the value is null when the request was
		/// null.
		/// </summary>
		public abstract string Cpf { get; }

		protected PgccServiceException(string message, string pgccService, string providerType, Guid operationId, Exception innerException)
			: base(message, innerException)
		{
			OperationId = operationId;
			PgccService = pgccService;
			ProviderType = providerType;
		}
	}
}
