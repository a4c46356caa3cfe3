using System;

namespace Melsano.PgccService
{
	/// <summary>
	/// Base exception type for operations that failed registering consent.
	/// </summary>
	public class PgccServiceRegisterConsentException : PgccServiceException
	{
		public RegisterConsentRequest Request { get; }

		/// <summary>
		/// True when the wrapped exception was marked outcome-unknown. The consent may exist, so
		/// check its status before retrying.
		/// </summary>
		public bool OutcomeUnknown { get; }

		/// <summary>
		/// The retry hint in the message and OutcomeUnknown both come from the same mark on
		/// innerException.
		/// </summary>
		internal PgccServiceRegisterConsentException(string pgccService, string providerType, RegisterConsentRequest request, Guid operationId, Exception innerException)
			: base($"PgccService '{pgccService}' (provider '{providerType}') encountered an error while registering consent (OperationId: {operationId}){(PgccServiceUtil.IsMarkedOutcomeUnknown(innerException) ? " - the consent may have been registered, check its status before retrying" : "")} -- {request}", pgccService, providerType, operationId, innerException)
		{
			Request = request;
			OutcomeUnknown = PgccServiceUtil.IsMarkedOutcomeUnknown(innerException);
		}

		public override string Cpf => Request?.Cpf;
	}
}
