/*
 * Holds a key-pair generation result: a CSR, a private key id, and user and machine names.
 */
namespace Melsano.WebPki.CommonApi {
	public class GenerateKeyPairResponse {
		public string Csr { get; set; }

		public string PrivateKeyId { get; set; }

		public string UserName { get; set; }

		public string MachineName { get; set; }
	}
}
