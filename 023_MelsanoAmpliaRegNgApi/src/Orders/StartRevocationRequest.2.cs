using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	/// <summary>
	/// Parameters for certificate revocation start
	/// </summary>
	public class StartRevocationRequest : SubjectOperationRequest
	{
	}
}
