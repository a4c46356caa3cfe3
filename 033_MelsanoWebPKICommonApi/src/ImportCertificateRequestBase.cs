using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// Abstract, so only derived request types are instantiated; these three fields are shared by
	/// them.
	/// </summary>
	public abstract class ImportCertificateRequestBase {
		/// <summary>
		/// ID of private key corresponding to the certificate
		/// </summary>
		public string PrivateKeyId { get; set; }
		
		/// <summary>
		/// Base-64 encoded content of user certificate
		/// </summary>
		public string CertificateContent { get; set; }
		
		/// <summary>
		/// List of base-64 encoded content of CA certificates 
		/// </summary>
		public List<string> CaCertificates { get; set; }
	}
}
