namespace Melsano.WebPKI.API {
	/// <summary>Constants for .NET Framework Cryptography Error Codes</summary>
    public static class NetCryptoErrors {
		/// <summary>Error code for a keyset not defined error.</summary>
		public static readonly int KeysetNotDefined = unchecked((int)0x80090019);

		/// <summary>
		/// The keyset does not exist.
        /// </summary>
        public static readonly int BadKeyset = unchecked((int)0x80090016);

        /// <summary>
        /// No key.
        /// </summary>
        public static readonly int NoKey = unchecked((int)0x8009000D);

        /// <summary>
        /// Algorithm identifier is not valid.
        /// </summary>
        public static readonly int BadAlgorithmId = unchecked((int)0x80090008);

        /// <summary>
        /// Invalid provider type specified.
        /// </summary>
        public static readonly int BadProviderType = unchecked((int)0x80090014);

        /// <summary>
        /// Invalid provider specified.
        /// </summary>
        public static readonly int BadProvider = unchecked((int)0x80090013);
    }
}
