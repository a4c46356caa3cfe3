using System;
using System.Net.Http;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.IssueProcedure;
using Melsano.Amplia.Api.Keys;
using Melsano.RestClient;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// The exception that is thrown when the Amplia service returns an error.
    /// </summary>
    public class AmpliaException : RestException
    {
        /// <summary>
        /// The error code as a string.
        /// </summary>
        public string CodeStr { get; private set; }
        
        /// <summary>
        /// The error code as an enum type.
        /// </summary>
        public ErrorCodes Code { get; private set; }

        /// <summary>
        /// The error message intented for end users.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Takes code and message from the service's error body; errorModel must not be null.
        /// </summary>
        public AmpliaException(HttpMethod verb, Uri uri, ErrorModel errorModel)
            : base(formatMessage(errorModel), verb, uri)
        {
            CodeStr = errorModel.CodeStr;
            Code = errorModel.Code;
            ErrorMessage = errorModel.Message;
        }

        private static string formatMessage(ErrorModel errorModel)
        {
            // Example: code "X" with message "Y" gives "Amplia API error X: Y".
            return $"Amplia API error {errorModel.CodeStr}: {errorModel.Message}";
        }
    }

    /// <summary>
    /// Thrown when the Amplia key's PIN is incorrect.
    /// </summary>
    public class IncorrectPinException : Exception
    {
        /// <summary>
        /// Status of the PIN.
        /// </summary>
        public PinStatus PinStatus { get; }

        /// <summary>
        /// PinStatus carries the service's report on the PIN.
        /// </summary>
        public IncorrectPinException(PinStatus pinStatus)
            :
            base("The given PIN is incorrect")
        {
            PinStatus = pinStatus;
        }
    }

	/// <summary>
	/// Thrown when the Amplia certificate order is locked.
	/// </summary>
	public class OrderLockedException : Exception
	{
		public OrderLockedException(string message, Exception innerException = null) :
			base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Thrown when the Amplia service failed to start the issue procedure.
	/// </summary>
	public class StartIssueProcedureException : Exception
    {
        /// <summary>
        /// The reason why it failed.
        /// </summary>
        public StartIssueProcedureFailures Failure { get; }

        /// <summary>
        /// The failure enum value is put into the message with its name, so callers can also switch
        /// on Failure.
        /// </summary>
        public StartIssueProcedureException(StartIssueProcedureFailures failure) :
            base($"Could not start issue procedure: {failure}")
        {
            Failure = failure;
        }
    }
}
