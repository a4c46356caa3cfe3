using Melsano.Pki;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Melsano.TelreTo.Site.Services;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Commands;

/// <summary>
/// Console command that issues a test timestamp through one configured timestamp provider (by id
/// or name) on the default tier, and says whether it worked.
/// </summary>
[Command("test-timestamp-provider", "Issues a test timestamp with the given timestamp provider")]
public class TestTimestampProviderCommand(TimestampService timestampService, IOptions<PkiSuiteConfig> pkiSuiteConfig) : ICommand
{
	public async Task RunAsync(List<string> args)
	{
		// The license has to be loaded before the timestamp is requested and validated.
		PkiConfig.LoadLicense(Convert.FromBase64String(pkiSuiteConfig.Value.SdkLicense));

		var providerRef = args.ElementAtOrDefault(0);
		if (string.IsNullOrEmpty(providerRef))
		{
			Console.WriteLine("Syntax: test-timestamp-provider <provider id or name>");
			return;
		}
		var provider = timestampService.GetProviderByIdentifier(providerRef);
		await timestampService.TestProviderAsync(provider);
		Console.WriteLine($"Timestamp provider {provider.Name} issued a test timestamp");
	}
}
