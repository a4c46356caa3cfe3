using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	// Requests of the "keySignData" and "keySignHash" commands: signing with a key generated
	// earlier (generateSoftwareRsaKeyPair / generateTokenRsaKeyPair), named by its id and, for a
	// token key, the token's serial number and PKCS#11 modules. Written from their callers.
	public class BaseKeySignRequest {
		public string PrivateKeyId { get; set; }

		public string TokenSerialNumber { get; set; }

		public List<string> Pkcs11Modules { get; set; }

		public string DigestAlgorithm { get; set; }
	}

	public class KeySignDataRequest : BaseKeySignRequest {
		public byte[] Data { get; set; }
	}

	public class KeySignHashRequest : BaseKeySignRequest {
		public byte[] Hash { get; set; }
	}
}
