/*
 * Starts a dedicated Hangfire worker server for the notifications queue when the general
 * configuration allows background job processing, and stops it with the host. StartAsync builds
 * the options from the notification provider settings and creates the server. StopAsync signals it
 * and waits within the host's shutdown token, and Dispose releases it. When processing is off, no
 * server exists and StopAsync and Dispose return without work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Hosted
{
	/// <summary>
	/// Hosts the Hangfire <c>BackgroundJobServer</c> that processes the <c>notifications</c> queue.
	/// </summary>
	public sealed class NotificationsJobServerHost : IHostedService, IDisposable
	{
		private IServiceProvider services;
		private IOptions<GeneralConfig> generalConfig;
		private IOptions<NotificationProvidersConfig> notificationProvidersConfig;
		private ILogger<NotificationsJobServerHost> logger;
		/// <summary>
		/// Null until StartAsync creates it, and null again after Dispose; IsRunning reads it.
		/// </summary>
		private BackgroundJobServer server;

		#region Constructor

		public NotificationsJobServerHost(
				IServiceProvider services,
				IOptions<GeneralConfig> generalConfig,
				IOptions<NotificationProvidersConfig> notificationProvidersConfig,
				ILogger<NotificationsJobServerHost> logger)
		{
			this.services = services;
			this.generalConfig = generalConfig;
			this.notificationProvidersConfig = notificationProvidersConfig;
			this.logger = logger;
		}

		#endregion Constructor

		#region Properties

		/// <summary>Whether the Hangfire server was created (false when <c>ProcessBackgroundJobs</c> is off).</summary>
		public bool IsRunning => server != null;

		#endregion Properties

		#region Methods

		/// <summary>
		/// The worker count is clamped to at least one: a JobWorkerCount of 0 or -2 gives 1 worker,
		/// and 4 gives 4. The server listens only to the notifications queue and is named after the
		/// machine plus ":notifications".
		/// </summary>
		public static BackgroundJobServerOptions BuildOptions(NotificationProvidersConfig config)
		{
			return new BackgroundJobServerOptions
			{
				ServerName = Environment.MachineName + ":notifications",
				Queues = new[] { "notifications" },
				WorkerCount = Math.Max(1, config.JobWorkerCount)
			};
		}

		public Task StartAsync(CancellationToken cancellationToken)
		{
			if (!generalConfig.Value.ProcessBackgroundJobs)
			{
				return Task.CompletedTask;
			}

			var options = BuildOptions(notificationProvidersConfig.Value);
			// JobStorage is resolved from the provider given to the constructor.
			server = new BackgroundJobServer(options, services.GetRequiredService<JobStorage>());

			logger.LogInformation(
				"Started Hangfire server {ServerName} on queue {Queue} with {WorkerCount} workers",
				options.ServerName,
				"notifications",
				options.WorkerCount);

			return Task.CompletedTask;
		}

		public async Task StopAsync(CancellationToken cancellationToken)
		{
			if (server == null)
			{
				return;
			}

			// SendStop only signals the workers; the wait below lets running jobs finish until the
			// host's shutdown token fires.
			server.SendStop();
			try
			{
				await server.WaitForShutdownAsync(cancellationToken);
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				// On timeout the server is not awaited further; Dispose releases it later.
				logger.LogWarning(
					"Hangfire server for queue {Queue} did not stop within the host shutdown timeout; it is disposed with the host",
					"notifications");
			}
		}

		public void Dispose()
		{
			server?.Dispose();
			// Clearing the field makes a second Dispose a no-op and makes IsRunning false.
			server = null;
		}

		#endregion Methods
	}
}
