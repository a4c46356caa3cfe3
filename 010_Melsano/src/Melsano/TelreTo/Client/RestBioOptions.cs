using System;

namespace Melsano.TelreTo.Client
{
	/// <summary>
	/// Configuration options for REST biometric services.
	/// </summary>
	public class RestBioOptions
	{
		/// <summary>
		/// Timeout, in seconds, used in deferred notifications.
		/// </summary>
		public double DeferredCompletionTimeoutSeconds
		{
			// The two properties share one value; setting 90 seconds gives a TimeSpan of 1.5
			// minutes.
			get => DeferredCompletionTimeout.TotalSeconds;
			set => DeferredCompletionTimeout = TimeSpan.FromSeconds(value);
		}

		/// <summary>
		/// Timeout in deferred notifications.
		/// </summary>
        public TimeSpan DeferredCompletionTimeout { get; set; } = TimeSpan.FromMinutes(1);
	}
}
