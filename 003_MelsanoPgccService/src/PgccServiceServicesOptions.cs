/*
 * General settings read by the factory and PgccService: the default name, the services created
 * together, and whether logs show CPFs unredacted.
 */
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.PgccService
{
	public class PgccServiceServicesOptions
	{
		public string DefaultService { get; set; }

		public List<string> NamedServices { get; set; }

		public bool HasDefaultNamedService { get; set; }

		public bool EnableSensitiveDataLogging { get; set; }
	}
}
