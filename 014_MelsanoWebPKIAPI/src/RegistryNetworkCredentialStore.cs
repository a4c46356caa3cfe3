namespace Melsano.WebPKI.API {
	using System;
	using System.Linq;
	using System.Net;
	using System.Security.Cryptography;
	using System.Text;

	using Melsano.WebPki.NetFramework;
	using Microsoft.Win32;

	/// <summary>
	/// Implementation of NetworkCredentialStore that stores credentials in Windows Registry
	/// </summary>
	public class RegistryNetworkCredentialStore : INetworkCredentialStore {
		private RegistryKey registryKey;
		public RegistryNetworkCredentialStore(RegistryKey registryKey, string rootKeyName = "ProxyCredentials") {
			if (registryKey == null) {
				throw new ArgumentNullException(Constants.ParamRegistry);
			}
			// CreateSubKey opens the key if it exists, so constructing the store never wipes saved
			// entries.
			this.registryKey = registryKey.CreateSubKey(rootKeyName);
		}

		/// <summary>
		/// Clears the stored credentials for a given WebProxy address
		/// </summary>
		/// <param name="uri">WebProxy Address</param>
		public void Clear(Uri uri) {
			// Subkey names are the URI text, so two spellings of the same proxy address are stored
			// as separate entries.
			if (this.registryKey.GetSubKeyNames().Contains(uri.ToString())) {
				this.registryKey.DeleteSubKey(uri.ToString());
			}
		}

		/// <summary>
		/// Loads the stored credentials for a given WebProxy address
		/// </summary>
		/// <param name="uri">WebProxy Address</param>
		/// <returns>The NetworkCredetial</returns>
		public NetworkCredential Load(Uri uri) {
			var sk = this.registryKey.OpenSubKey(uri.ToString());
			if (sk == null) {
				return null;
			}
			var userName = sk.GetValue(Constants.ValueUserName) as string;
			// A value stored as a plain string is returned as is; only binary values are
			// decrypted.
			var password = readPassword(sk.GetValue(Constants.ValuePassword));
			var domain = sk.GetValue(Constants.ValueDomain) as string;
			
			// A missing user name or password means there is no usable login, and null is
			// returned.
			if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)) {
				return null;
			}
			return new NetworkCredential() { UserName = userName, Password = password, Domain = domain };
		}

		/// <summary>
		/// Saves the credentails for a given path in the store
		/// </summary>
		/// <param name="uri">Address of the WebProxy</param>
		/// <param name="networkCredential">The Network Credentials</param>
		public void Save(Uri uri, NetworkCredential networkCredential) {
			var sk = this.registryKey.CreateSubKey(uri.ToString());
			sk.SetValue(Constants.ValueUserName, networkCredential.UserName);
			// DPAPI with CurrentUser scope means only the same Windows user account can decrypt
			// the password.
			sk.SetValue(Constants.ValuePassword, ProtectedData.Protect(Encoding.UTF8.GetBytes(networkCredential.Password), null, DataProtectionScope.CurrentUser), RegistryValueKind.Binary);
			sk.SetValue(Constants.ValueDomain, networkCredential.Domain);
		}

		private static string readPassword(object storedValue) {
			var protectedBytes = storedValue as byte[];
			if (protectedBytes == null) {
				return storedValue as string;
			}
			try {
				return Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser));
			} catch (CryptographicException) {
				return null;
			}
		}
	}
}
