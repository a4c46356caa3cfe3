/*
 * Keeps nonces in process memory, keyed by their Base64 text, and lets each stored nonce pass
 * CheckAndRemove only once, because a hit removes it. Only the presence of a key matters; the
 * stored 0 is never read.
 */
using System;
using System.Collections.Generic;
using Melsano.Pki.Stores;

namespace Melsano.Pki.BrazilTrustServices
{
	internal class MemoryNonceStore : INonceStore
	{
		private readonly Dictionary<string, int> nonces = new Dictionary<string, int>();

		public void Store(byte[] nonce)
		{
			nonces[getNonceKey(nonce)] = 0;
		}

		public bool CheckAndRemove(byte[] nonce)
		{
			var k = getNonceKey(nonce);
			if (nonces.ContainsKey(k))
			{
				nonces.Remove(k);
				return true;
			}
			return false;
		}

		private static string getNonceKey(byte[] nonce)
		{
			return Convert.ToBase64String(nonce);
		}
	}
}
