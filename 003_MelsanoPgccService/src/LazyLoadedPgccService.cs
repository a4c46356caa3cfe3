using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.PgccService
{
	/// <summary>
	/// Wrapper around the real service that will only be created when there is
	/// an actual method call. We use it because we want to be lazy with eventual
	/// disposable services being eagerly created by DI.
	/// </summary>
	internal sealed class LazyLoadedPgccService : IPgccService, IDisposable
	{
		readonly Lazy<IPgccService> pgccService;

		public LazyLoadedPgccService(IPgccServiceFactory pgccServiceFactory)
		{
			// Lazy's default mode runs the factory once even under concurrent first use. If it
			// throws, every later access rethrows that same exception.
			this.pgccService = new Lazy<IPgccService>(() => pgccServiceFactory.CreatePgccService());
		}

		/// <summary>
		/// Reading Name or ProviderType also creates the underlying service.
		/// </summary>
		public string Name => this.pgccService.Value.Name;

		public string ProviderType => this.pgccService.Value.ProviderType;

		public void Dispose()
		{
			// Nothing is disposed when the service was never created, so Dispose never builds a
			// service only to tear it down.
			if (this.pgccService.IsValueCreated)
			{
				this.pgccService.Value.Dispose();
			}
		}

		public Task<GetHashResult> GetHashAsync(GetHashRequest request, CancellationToken cancellationToken = default) => this.pgccService.Value.GetHashAsync(request, cancellationToken);

		public Task<RegisterConsentResult> RegisterConsentAsync(RegisterConsentRequest request, CancellationToken cancellationToken = default) => this.pgccService.Value.RegisterConsentAsync(request, cancellationToken);

		public Task<GetConsentStatusResult> GetConsentStatusAsync(GetConsentStatusRequest request, CancellationToken cancellationToken = default) => this.pgccService.Value.GetConsentStatusAsync(request, cancellationToken);
	}
}
