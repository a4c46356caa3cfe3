/*
 * Builds PgccService instances by name: it resolves the name, reads that name's PgccServiceOptions
 * to find the provider type, asks the provider manager for that type's descriptor, and lets the
 * descriptor create the provider from the service container. General options are read from the
 * monitor on each call, so creation reflects their current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.PgccService
{
	internal class PgccServiceFactory : IPgccServiceFactory
	{
		readonly IServiceProvider serviceProvider;
		readonly IOptionsMonitor<PgccServiceOptions> optionsMonitor;
		readonly PgccServiceProviderManager pgccProviderManager;
		readonly ILogger<PgccService> pgccLogger;
		readonly IOptionsMonitor<PgccServiceServicesOptions> generalOptions;

		public PgccServiceFactory(
			IServiceProvider serviceProvider,
			IOptionsMonitor<PgccServiceServicesOptions> servicesOptions,
			IOptionsMonitor<PgccServiceOptions> optionsMonitor,
			PgccServiceProviderManager pgccProviderManager,
			ILogger<PgccService> pgccLogger)
		{
			this.serviceProvider = serviceProvider;
			this.optionsMonitor = optionsMonitor;
			this.pgccProviderManager = pgccProviderManager;
			this.pgccLogger = pgccLogger;
			this.generalOptions = servicesOptions;
		}

		public IPgccService CreatePgccService() => this.CreatePgccService(name: null);

		public IPgccService CreatePgccService(string? name)
		{
			PgccServiceServicesOptions generalOptions = this.getGeneralOptions();
			// An explicit name wins, then DefaultService, then the options default name.
			name ??= generalOptions.DefaultService ?? Options.DefaultName;
			PgccServiceOptions options = this.optionsMonitor.Get(name);
			// A name with no configured Type counts as unregistered.
			if (string.IsNullOrEmpty(options.Type))
			{
				throw new InvalidPgccServiceException(name);
			}
			// Throws InvalidOperationException when no provider type with that name was
			// registered, compared case-insensitively.
			PgccServiceProviderDescriptor providerDescriptor = this.pgccProviderManager.GetProviderDescriptor(options.Type);
			IPgccServiceProvider provider = providerDescriptor.CreateProvider(this.serviceProvider, name);
			return new PgccService(name, generalOptions, provider, logger: this.pgccLogger);
		}

		public List<IPgccService> CreateAllPgccServices()
		{
			PgccServiceServicesOptions generalOptions = this.getGeneralOptions();
			var services = new List<IPgccService>();
			// The default-named service comes first in the list, followed by each entry of
			// NamedServices in order.
			if (generalOptions.HasDefaultNamedService)
			{
				services.Add(CreatePgccService(Options.DefaultName));
			}
			services.AddRange(generalOptions.NamedServices.Select(this.CreatePgccService));
			return services;
		}

		private PgccServiceServicesOptions getGeneralOptions() => this.generalOptions.Get(Options.DefaultName);
	}
}
