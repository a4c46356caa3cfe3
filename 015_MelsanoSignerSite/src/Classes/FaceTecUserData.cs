/*
 * Holds a selfie hash and a liveness request's session id as plain data carriers.
 */
namespace Melsano.Signer.Site.Classes
{
	public class Liveness3dAuthenticationData
	{
		public byte[] SelfieHash { get; set; }
		public Liveness3dRequestEvidences LivenessRequest { get; set; }
	}

	public class Liveness3dRequestEvidences
	{
		public string SessionId { get; set; }
	}
}
