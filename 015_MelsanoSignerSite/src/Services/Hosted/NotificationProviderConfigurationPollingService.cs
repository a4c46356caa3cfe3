using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Site.Services.NotificationProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services.Hosted
{
	/// <summary>
	/// Polls the database for Notification Provider configuration changes and reloads it when one is detected
	/// </summary>
	public class NotificationProviderConfigurationPollingService : BackgroundService
	{
		// Chosen to strike a balance: small enough that a change made in the Administration area takes
		// effect on this instance quickly, large enough to add negligible load to the database
		private static readonly TimeSpan pollingInterval = TimeSpan.FromMinutes(5);

		private NotificationProviderConfigurationLoader configurationLoader;
		private ILogger<NotificationProviderConfigurationPollingService> logger;

		#region Constructor

		public NotificationProviderConfigurationPollingService(
				NotificationProviderConfigurationLoader configurationLoader,
				ILogger<NotificationProviderConfigurationPollingService> logger)
		{
			this.configurationLoader = configurationLoader;
			this.logger = logger;
		}

		#endregion Constructor

		#region Methods

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			// The first tick fires one interval after start, so the initial load is left to the
			// startup service. Ticks that fall due while a reload is running collapse into one.
			var timer = new PeriodicTimer(pollingInterval);
			try
			{
				// Cancellation during the wait throws out of the loop, and the finally still
				// disposes the timer.
				while (await timer.WaitForNextTickAsync(stoppingToken))
				{
					try
					{
						bool reloaded = await configurationLoader.ReloadIfChangedAsync(stoppingToken);
						if (reloaded)
						{
							logger.LogInformation("Notification provider configuration reloaded after a change in the database");
						}
					}
					catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
					{
						return;
					}
					catch (Exception ex)
					{
						// A failed poll is logged, and the next tick retries, so one database
						// error doesn't stop the service.
						logger.LogError(ex, "Failed to check the notification provider configuration for changes");
					}
				}
			}
			finally
			{
				timer.Dispose();
			}
		}

		#endregion Methods
	}
}
