/*
 * Runs once at host start in two independent steps. It first reloads the administrators'
 * notification provider settings through the shared loader, then registers provider entries
 * through a service resolved from a short-lived scope. Each step has its own try block, so a
 * failure in the first still lets the second run, and neither failure stops the host.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Services.NotificationProviders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.Hosted
{
	public class NotificationProviderStartupService : IHostedService
	{
		/// <summary>
		/// Used to create one scope for the registration step, so the entry service resolved from
		/// it is released as soon as registration finishes.
		/// </summary>
		private IServiceScopeFactory scopeFactory;
		private NotificationProviderConfigurationLoader configurationLoader;
		private ILogger<NotificationProviderStartupService> logger;

		#region Constructor

		public NotificationProviderStartupService(
				IServiceScopeFactory scopeFactory,
				NotificationProviderConfigurationLoader configurationLoader,
				ILogger<NotificationProviderStartupService> logger)
		{
			this.scopeFactory = scopeFactory;
			this.configurationLoader = configurationLoader;
			this.logger = logger;
		}

		#endregion Constructor

		#region Methods

		public async Task StartAsync(CancellationToken cancellationToken)
		{
			// Load the overrides set by administrators (if any) before anything resolves
			// a notification service. Failures are non-fatal: the values in appsettings
			// remain in effect until the next reload
			try
			{
				await configurationLoader.ReloadAsync(cancellationToken);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Failed to load the notification provider overrides from the database on startup; appsettings values are used until the next reload");
			}

			// Runs whether or not the reload above succeeded.
			try
			{
				using var scope = scopeFactory.CreateScope();

				var entryService = scope.ServiceProvider.GetRequiredService<NotificationProviderEntryService>();
				await entryService.EnsureProvidersRegisteredAsync(cancellationToken);
			}
			catch (Exception ex)
			{
				logger.LogWarning(ex, "Failed to register notification provider entries on startup; providers will use defaults until next restart");
			}
		}

		/// <summary>
		/// Nothing to stop: both steps complete inside StartAsync.
		/// </summary>
		public Task StopAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}

		#endregion Methods
	}
}
