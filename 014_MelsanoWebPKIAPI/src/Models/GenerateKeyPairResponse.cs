namespace Melsano.WebPKI.API.Models {
	/// <summary>
	/// Base response for key generation. The certificate request is returned as a string.
	/// </summary>
	public class GenerateKeyPairResponse {
		public string Csr { get; set; }
	}
}
