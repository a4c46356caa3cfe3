namespace Melsano.TelreTo.Api.SignatureSessions
{
	using global::System;

	/// <summary>
	///     Response of signature preparation operations.
	/// </summary>
	public class PrepareSignatureResponse
	{
		/// <summary>
		///     Whether the call was succesful
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		///     The failure that has occured, if any.
		/// </summary>
		public PrepareSignatureFailures? Failure { get; set; }

		/// <summary>
		///     An URL-safe base64 encoded string containing the serialized state of the signature operation.
		/// </summary>
		public string State { get; set; }

		/// <summary>
		///     The hash to be signed.
		/// </summary>
		public DigestAlgorithmAndValueModel ToSignHash { get; set; }

		/// <summary>
		///     This property is kept only for backward compatibility and is always `true`
		/// </summary>
		[Obsolete("This property is kept only for backward compatibility and is always `true`")]
		public bool SupportsPreview { get; set; } = true;
	}
}
