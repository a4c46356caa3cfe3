/*
 * Carries one flag, CancelInstances, which is false unless set.
 */
namespace Melsano.WebPki.CommonApi {
	public class GetInfoRequest {
		public bool CancelInstances { get; set; }
	}
}
