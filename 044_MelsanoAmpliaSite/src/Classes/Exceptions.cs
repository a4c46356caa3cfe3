using System;
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.Classes
{
	/// <summary>
	/// Represents an exception happened in the business logic that can be handled by the API consumers.
	/// </summary>
	public class ApiException : Spa.Engine.ApiException<ErrorCodes>
	{
		public ApiException(ErrorCodes errorCode, string errorMessage, object details = null, Exception innerException = null)
			: base(errorCode, errorMessage, details, innerException)
		{ }
	}

	/// <summary>
	/// Thrown to end a simulated run once it has gone far enough.
	/// </summary>
	public class SimulationCompletedException : Exception
	{
		public SimulationCompletedException() : base("Simulation completed")
		{ }
	}

	public class AbnormalSimulationException : Exception
	{
		public AbnormalSimulationException() : base("Simulation followed an abnormal execution path")
		{ }
	}

	/// <summary>
	/// Raised when a CRL fails its consistency check.
	/// </summary>
	public class CrlConsistencyCheckFailedException : Exception
	{
		public CrlConsistencyCheckFailedException(string message, Exception innerException = null) : base(message, innerException)
		{ }
	}
}
