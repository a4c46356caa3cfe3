/*
 * Exception PgccService throws when getting consent status fails, keeping the request and exposing
 * its CPF.
 */
using System;

namespace Melsano.PgccService
{
	/// <summary>
	/// Base exception type for operations that failed getting the consent status.
	/// </summary>
	public class PgccServiceGetConsentStatusException : PgccServiceException
	{
		public GetConsentStatusRequest Request { get; }

		/// <summary>
		/// The message embeds the request through its parameterless ToString, which redacts the
		/// CPF; a null request leaves that part empty.
		/// </summary>
		internal PgccServiceGetConsentStatusException(string pgccService, string providerType, GetConsentStatusRequest request, Guid operationId, Exception innerException)
			: base($"PgccService '{pgccService}' (provider '{providerType}') encountered an error while getting consent status (OperationId: {operationId}) -- {request}", pgccService, providerType, operationId, innerException)
		{
			Request = request;
		}

		public override string Cpf => Request?.Cpf;
	}
}
