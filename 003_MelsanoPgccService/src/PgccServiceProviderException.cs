using System;

namespace Melsano.PgccService
{
	public class PgccServiceProviderException : Exception
	{
		internal PgccServiceProviderException(string message, Exception innerException = null, bool outcomeUnknown = false)
			: base(message, innerException)
		{
			// Check if receiving system has to assume the worst.
			if (outcomeUnknown)
			{
				// The mark lets PgccServiceRegisterConsentException report OutcomeUnknown when it
				// wraps this exception.
				PgccServiceUtil.MarkOutcomeUnknown(this);
			}
		}
	}
}
