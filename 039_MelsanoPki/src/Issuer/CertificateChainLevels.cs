namespace Melsano.Pki.Issuer {
	/// <summary>
	/// Values run from the root down, so a lower number is nearer the top of the chain.
	/// </summary>
	public enum CertificateChainLevels {
		RootCA = 1,
		IntermediateCA = 2,
		/// <summary>
		/// Name of IntermediateCA in other versions of the library.
		/// </summary>
		Subordinate = 2,
		EndEntity = 3
	}
}
