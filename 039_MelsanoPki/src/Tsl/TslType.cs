namespace Melsano.Pki.Tsl {
	/// <summary>
	/// This type has been declared externally as the distinction
	/// is unnecessary from the TSL user's perspective.
	/// TSL.type and TSP.type have non-overlapping well-known values.
	/// </summary>
	internal enum TslType {
		/// <summary>
		/// Generic is the default for a list whose type is unrecognised.
		/// </summary>
		Generic,
		Schemes
	}
}
