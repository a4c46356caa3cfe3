using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;

namespace Melsano.Amplia.Site.KeyStores
{
	/// <summary>
	/// Configuration for a database key store.
	/// </summary>
	public class DatabaseKeyStoreConfig : KeyStoreConfig
	{
		public override KeyStoreTypes Type => KeyStoreTypes.Database;

		/// <summary>
		/// Supported curves default to those .NET can handle, as keys in this store are processed
		/// in managed code.
		/// </summary>
		public override List<string> DefaultSupportedCurves => CryptoUtil.GetDotNetECCurves();

		public DatabaseKeyStoreConfig(string name) : base(name) { }
	}

	public class DatabaseKeyParameters : KeyStoreParameters
	{
		public override KeyStoreTypes Type => KeyStoreTypes.Database;

		/// <summary>
		/// The algorithm and curveOID or keyLength for the key being created or referenced.
		/// </summary>
		public KeyInfo? KeyInfo { get; set; }

		/// <summary>
		/// The private key, encrypted.
		/// </summary>
		public byte[]? EncryptedPrivateKey { get; set; }

		/// <summary>
		/// The public signature key.
		/// </summary>
		public byte[]? PublicKey { get; set; }

		/// <summary>
		/// The key derivation parameters used while encrypting the private key.
		/// </summary>
		public string? PinKeyDerivationParams { get; set; }

	}
}
