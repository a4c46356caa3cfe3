/*
 * Contract for the three consent operations, each async and cancellable; as an IDisposable it lets
 * implementations release their provider, as PgccService does and the lazy wrapper passes on once
 * created.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.PgccService
{
	public interface IPgccService : IDisposable
	{
		string Name { get; }

		string ProviderType { get; }

		Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default);

		Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default);

		Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default);
	}
}
