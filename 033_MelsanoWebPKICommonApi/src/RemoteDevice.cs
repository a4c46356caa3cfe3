namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// A paired mobile device reached through the cloud relay (SignRequestBase.RemoteDevice):
	/// the relay session, the key shared with the device and, when known, its certificate.
	/// </summary>
	public class RemoteDevice {
		public string SessionId { get; set; }

		public byte[] Key { get; set; }

		public byte[] CertificateContent { get; set; }
	}
}
