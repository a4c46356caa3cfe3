/*
 * Enumerates the CryptoAPI key containers of a provider through advapi32 calls. CapiProvider names
 * the provider, and CapiKeyContainer carries each container name found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Melsano.Capi
{
	/// <summary>
	/// A CryptoAPI provider, named by its name and type (Windows only: advapi32.dll).
	/// </summary>
	public class CapiProvider
	{
		public string Name { get; private set; }
		public int Type { get; private set; }

		/// <summary>
		/// The default provider of the RSA/AES type, the one Util.GetDefaultRsaProvider opens keys in.
		/// </summary>
		public static CapiProvider GetDefault()
		{
			return new CapiProvider { Name = null, Type = 24 }; // PROV_RSA_AES
		}
	}

	public class CapiKeyContainer
	{
		public string Name { get; internal set; }
	}

	public static class CapiUtil
	{
		private const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
		private const uint PP_ENUMCONTAINERS = 2;
		private const uint CRYPT_FIRST = 1;
		private const uint CRYPT_NEXT = 2;
		private const int ERROR_NO_MORE_ITEMS = 259;

		/// <summary>
		/// Lists the key containers of the current user in the provider.
		/// </summary>
		public static List<CapiKeyContainer> ListKeyContainers(CapiProvider provider)
		{
			// CRYPT_VERIFYCONTEXT opens the provider without naming a container, which is enough
			// to enumerate. If the provider cannot be opened, the method throws with the Win32
			// error.
			if (!CryptAcquireContext(out var hProv, null, provider.Name, (uint)provider.Type, CRYPT_VERIFYCONTEXT))
				throw new Win32Exception(Marshal.GetLastWin32Error());
			try
			{
				var list = new List<CapiKeyContainer>();
				uint flags = CRYPT_FIRST;
				while (true)
				{
					uint len = 0;
					if (!CryptGetProvParam(hProv, PP_ENUMCONTAINERS, null, ref len, flags) || len == 0)
						break;
					var data = new byte[len];
					if (!CryptGetProvParam(hProv, PP_ENUMCONTAINERS, data, ref len, flags))
						break;
					// The name is read as ASCII and trailing NUL characters are trimmed; for
					// example, a buffer holding abc followed by a terminator gives abc.
					list.Add(new CapiKeyContainer { Name = Encoding.ASCII.GetString(data, 0, (int)len).TrimEnd('\0') });
					flags = CRYPT_NEXT;
				}
				// The loop ends on the first failing call. ERROR_NO_MORE_ITEMS marks the normal
				// end of the list, and any other nonzero error is thrown.
				var error = Marshal.GetLastWin32Error();
				if (error != ERROR_NO_MORE_ITEMS && error != 0)
					throw new Win32Exception(error);
				return list;
			}
			finally
			{
				// The context is released in finally, so it is freed even when the enumeration
				// throws.
				CryptReleaseContext(hProv, 0);
			}
		}

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool CryptAcquireContext(out IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
	}
}
