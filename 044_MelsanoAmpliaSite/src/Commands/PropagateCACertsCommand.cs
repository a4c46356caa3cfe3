/*
 * Pushes the certificate of every CA in the database to blob storage destinations. The PKI SDK
 * license is loaded first, from base64 configuration. Each CA is loaded together with its key and
 * the key's subscription. The destination list comes from that subscription, or from the global
 * configuration when the subscription has none. Propagation is awaited one destination at a time,
 * with no error handling, so a failure ends the whole run.
 */
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Melsano.Pki;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Commands;


/// <summary>
/// Propagates CA certificates to blob storages
/// </summary>
[Command("propagate-ca-certs", "Propagates CA certificates to configured blob storage destinations")]
public class PropagateCACertsCommand : ICommand {
  private readonly AppDbContext dbContext;
  private readonly IOptions<AmpliaConfig> ampliaConfig;
  private readonly IOptions<PkiSuiteConfig> pkiSuiteConfig;
  private readonly PropagationService propagationService;


  public PropagateCACertsCommand(AppDbContext dbContext, IOptions<AmpliaConfig> ampliaConfig,
      IOptions<PkiSuiteConfig> pkiSuiteConfig, PropagationService propagationService) {

    this.dbContext = dbContext;
    this.ampliaConfig = ampliaConfig;
    this.pkiSuiteConfig = pkiSuiteConfig;
    this.propagationService = propagationService;
  }


  public async Task RunAsync(List<string> args) {
    Console.WriteLine($"Propagating CA certificates");

    // PKI Suite SDK license
    var sdkLicense = pkiSuiteConfig.Value.SdkLicense;
    if (string.IsNullOrEmpty(sdkLicense)) {
      throw new Exception("The PKI Suite SDK license must be set (setting 'PkiSuite:SdkLicense' or environment variable 'PkiSuite__SdkLicense')");
    }
    // Invalid base64 in the setting makes Convert.FromBase64String throw before any CA is read.
    PkiConfig.LoadLicense(Convert.FromBase64String(sdkLicense));

    // The Include chain is required because the loop reads ca.Key.Subscription; without it those
    // navigations would not be loaded.
    var cAs = await dbContext.CAs
      .Include(ca => ca.Key)
        .ThenInclude(k => k.Subscription)
      .ToListAsync();

    foreach (var ca in cAs) {
      // The fallback applies only when the subscription list is null. An empty subscription list
      // is kept as is, so that CA is skipped rather than using the global list.
      var blobServices = ca.Key.Subscription.CACertPropagationBlobServices ?? ampliaConfig.Value.CACertPropagationBlobServicesList;

      Console.WriteLine();
      Console.WriteLine($"### CA '{ca.Name}' ({ca.Id})");

      if (!blobServices.Any()) {
        Console.WriteLine($"(no propagation blob services configured)");
        continue;
      }

      foreach (var blobServiceName in blobServices) {
        Console.Write($"- To '{blobServiceName}' ...");

        // CancellationToken.None means a propagation cannot be interrupted from here once started.
        await propagationService.PropagateCACertificateAsync(ca, blobServiceName, CancellationToken.None);

        Console.WriteLine($" done");
      }
    }

    Console.WriteLine();
    Console.WriteLine($"CA certificate propagation completed.");
  }
}
