/*
 * Holds a session's liveness provider; null leaves it unchosen, unlike FaceLivenessProviders.None.
 */
namespace Melsano.TelreTo.Api.Bio.Sessions
{
	public interface IFaceLivenessSessionModel
	{
		FaceLivenessProviders? FaceLivenessProvider { get; set; }
	}
}
