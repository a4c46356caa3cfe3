/*
 * Exception PgccService throws when getting a hash fails, keeping the request and exposing its
 * CPF.
 */
using System;

namespace Melsano.PgccService
{
	/// <summary>
	/// Base exception type for operations that failed getting hash.
	/// </summary>
	public class PgccServiceGetHashException : PgccServiceException
	{
		public GetHashRequest Request { get; }

		/// <summary>
		/// The message embeds the request through its parameterless ToString, with the CPF
		/// redacted.
		/// </summary>
		internal PgccServiceGetHashException(string pgccService, string providerType, GetHashRequest request, Guid operationId, Exception innerException)
			: base($"PgccService '{pgccService}' (provider '{providerType}') encountered an error while getting hash (OperationId: {operationId}) -- {request}", pgccService, providerType, operationId, innerException)
		{
			Request = request;
		}

		/// <summary>
		/// Null-safe because PgccService also wraps null-request failures.
		/// </summary>
		public override string Cpf => Request?.Cpf;
	}
}
