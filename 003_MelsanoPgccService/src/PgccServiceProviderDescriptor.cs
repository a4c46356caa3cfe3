/*
 * Pairs the two delegates a provider type registers: one adds its options configuration for each
 * section, one builds a named provider instance.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.PgccService
{
	internal class PgccServiceProviderDescriptor
	{
		public Func<IServiceProvider, string, IPgccServiceProvider>? CreateProvider { get; set; }

		public Action<IServiceCollection, IConfigurationSection>? Configure { get; set; }
	}
}
