namespace Melsano.Pki.Pkcs11 {
	/// <summary>
	/// The available PKCS#1 padding algorithms.
	/// </summary>
	public enum PaddingAlgorithms {
		/// <summary>
		/// Uses the default padding for the default signature algorithm of the 
		/// signature certificate.
		/// </summary>
		Default,
        /// <summary>
        /// Uses the padding algorithm defined by PKCS#1 and RFC 8017 original v1.5.
        /// </summary>
        Pkcs1,
		/// <summary>
		/// Uses the padding algorithm defined by PKCS#1 and RFC 8017 v2.2 for 
		/// OAEP with SHA-1
		/// </summary>
		OaepSHA1,
		/// <summary>
		/// Uses the padding algorithm defined by PKCS#1 and RFC 8017 v2.2 for 
		/// OAEP with SHA-256
		/// </summary>
		OaepSHA256,
		/// <summary>
		/// Uses the padding algorithm defined by PKCS#1 and RFC 8017 v2.2 for 
		/// OAEP with SHA-384
		/// </summary>
		OaepSHA384,
		/// <summary>
		/// Uses the padding algorithm defined by PKCS#1 and RFC 8017 v2.2 for 
		/// OAEP with SHA-512
		/// </summary>
		OaepSHA512,
	}
}
