/*
 * Request type adding no members, so it carries exactly FinishBufferedContentRequest's properties.
 */
namespace Melsano.WebPki.CommonApi {
	public class FinishBufferedResponseRequest : FinishBufferedContentRequest {}
}
