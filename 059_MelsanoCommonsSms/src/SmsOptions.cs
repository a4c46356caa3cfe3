namespace Melsano.Commons.Sms
{
	public class SmsOptions
	{
		/// <summary>
		/// Type of SMS provider to use.
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// If the settings are complete.
		/// Used for automatic turn-on/turn-off of SMS services.
		/// </summary>
		[System.Obsolete("Use Disabled = true to disable, otherwise enabled state is automatically detected from configuration")]
		public bool? Enabled { get; set; }

		/// <summary>
		/// Whether logging of SMS body and number is enabled.
		/// </summary>
		public bool SensitiveDataLoggingEnabled { get; set; }

		/// <summary>
		/// Type of SMS provider to use if automatic resolution failed.
		/// This is useful when using a single provider, and also using automatic resolution as a fallback other providers.
		/// </summary>
		public string FallbackType { get; set; }

		/// <summary>
		/// Completely disable SMS services.
		/// </summary>
		public bool Disabled { get; set; }
	}
}
