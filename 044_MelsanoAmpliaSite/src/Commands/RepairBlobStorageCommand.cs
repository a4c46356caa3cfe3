/*
 * Finds CRLs whose blob is missing and rebuilds them from database data, signing them again with
 * the CA key. One scanner task walks the CRL rows newest first, checks for each blob, and feeds
 * missing ones into a bounded channel. The remaining tasks reissue each CRL and write it only if
 * its digest equals the stored checksum. The workers share the repaired and failed counters, so
 * they update them with Interlocked. parseArgs and initialize must run before either mode. With
 * --simulate, a single CRL is reissued into the temp folder instead.
 */
using System.Numerics;
using System.Threading.Channels;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Melsano.Pki;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Crl = Melsano.Amplia.Site.Entities.Crl;

namespace Melsano.Amplia.Site.Commands;

/// <summary>
/// Repairs missing CRL blobs by reissuing them from the database.
/// </summary>
[Command("repair-blobs", "Attempts to repair corrupted blobs")]
public class RepairBlobStorageCommand : ICommand {
  private readonly IServiceProvider serviceProvider;
  private readonly ILogger<RepairBlobStorageCommand> logger;
  private readonly IOptions<PkiSuiteConfig> pkiSuiteConfig;
  private readonly IKeyStoreClusterMonitor keyStoreClusterMonitor;
  private readonly ITimeProvider timeProvider;

  /// <summary>
  /// When set, the scan is limited to CRLs of this CA.
  /// </summary>
  private Guid? caId;
  private TimeSpan? abortIn;
  /// <summary>
  /// When set, the command runs simulation mode instead of the repair.
  /// </summary>
  private int? simulationCrlId;
  private int repairedCount;
  private int failedCount;
  /// <summary>
  /// This is the total task count, including the scanner. The default of 8 gives one scanner and
  /// seven repair workers.
  /// </summary>
  private int workerCount = 8;


  public RepairBlobStorageCommand(IServiceProvider serviceProvider, ILogger<RepairBlobStorageCommand> logger,
      IOptions<PkiSuiteConfig> pkiSuiteConfig, IKeyStoreClusterMonitor keyStoreClusterMonitor,
      ITimeProvider timeProvider) {
    this.serviceProvider = serviceProvider;
    this.logger = logger;
    this.pkiSuiteConfig = pkiSuiteConfig;
    this.keyStoreClusterMonitor = keyStoreClusterMonitor;
    this.timeProvider = timeProvider;
  }


  public async Task RunAsync(List<string> args) {
    parseArgs(args);

    initialize();

    if (simulationCrlId.HasValue) {
      await simulateCrlReissueAsync(simulationCrlId.Value);
    } else {
      await repairCrlsAsync();
    }
  }

  private void parseArgs(List<string> args) {
    var queue = new Queue<string>(args);

    // Options can come in any order. Each one consumes the next token, and a repeated option
    // overwrites the earlier value. Malformed values throw from the matching Parse call, e.g.
    // "--abort-in 01:30:00" means 90 minutes.
    while (queue.TryDequeue(out var arg)) {
      switch (arg) {
        case "--ca":
          if (!queue.TryDequeue(out var caIdStr)) {
            throw new Exception("Expected argument after --ca option");
          }
          caId = Guid.Parse(caIdStr);
          break;

        case "--workers":
          if (!queue.TryDequeue(out var workersStr)) {
            throw new Exception("Expected argument after --workers option");
          }
          workerCount = int.Parse(workersStr);
          break;

        case "--abort-in":
          if (!queue.TryDequeue(out var abortInStr)) {
            throw new Exception("Expected argument after --abort-in option");
          }
          abortIn = TimeSpan.Parse(abortInStr);
          break;

        case "--simulate":
          if (!queue.TryDequeue(out var simulateStr)) {
            throw new Exception("Expected argument after --simulate option");
          }
          simulationCrlId = int.Parse(simulateStr);
          break;

        default:
          throw new Exception("Invalid argument: '" + arg + "'");
      }
    }
  }


  private void initialize() {
    // PKI Suite SDK license
    var sdkLicense = pkiSuiteConfig.Value.SdkLicense;
    if (string.IsNullOrEmpty(sdkLicense)) {
      throw new Exception("The PKI Suite SDK license must be set (setting 'PkiSuite:SdkLicense' or environment variable 'PkiSuite__SdkLicense')");
    }
    PkiConfig.LoadLicense(Convert.FromBase64String(sdkLicense));

    // Reissuing signs through CA services, so the key store cluster monitor is started before any
    // work.
    keyStoreClusterMonitor.Initialize();
  }


  private async Task repairCrlsAsync() {
    var cancellationTokenSource = new CancellationTokenSource();
    if (abortIn.HasValue) {
      cancellationTokenSource.CancelAfter(abortIn.Value);
    }

    // The capacity is workerCount, so the scanner blocks in WriteAsync when that many CRLs are
    // waiting. The scan therefore never runs far ahead of the repairs.
    var channel = Channel.CreateBounded<Crl>(workerCount);

    Console.WriteLine("# Repairing CRL blobs");
    Console.WriteLine();
    Console.WriteLine("- CA       : " + (caId != null ? $"{caId}" : "all"));
    Console.WriteLine($"- Workers  : {workerCount}");
    Console.WriteLine("- Abort in : " + (abortIn != null ? $"{abortIn}" : "(run indefinitely)"));
    Console.WriteLine();
    Console.WriteLine("Press ESC to abort ...");

    var workerTasks = new List<Task>();

    workerTasks.Add(Task.Run(() => findCorruptedCrlsAsync(channel.Writer, cancellationTokenSource.Token)));

    for (var i = 0; i < workerCount-1; i++) {
      var workerTask = Task.Run(() => fulfillCrlRepairRequestsAsync(channel.Reader, cancellationTokenSource.Token));

      workerTasks.Add(workerTask);
    }

    // Wait until all work is done
    while (!workerTasks.All(t => t.IsCompleted)) {
      // Keys are polled every 100 ms without blocking. After ESC requests cancellation, further
      // key presses are left unread.
      while (!cancellationTokenSource.IsCancellationRequested && Console.KeyAvailable) {
        var key = Console.ReadKey(true);
        if (key.Key == ConsoleKey.Escape) {
          Console.WriteLine("Aborting ...");
          cancellationTokenSource.Cancel();

        } else {
          Console.WriteLine("Press ESC to abort or CTRL+C to halt");
        }
      }

      await Task.Delay(TimeSpan.FromMilliseconds(100));
    }

    Console.WriteLine();
    Console.WriteLine(cancellationTokenSource.IsCancellationRequested ? "Aborted." : "Completed.");
    Console.WriteLine();
    // Only CRLs that reached a worker are counted, so blobs not yet reached before an abort are
    // missing from this total.
    Console.WriteLine($"- Blobs corrupted : {repairedCount + failedCount:N0}");
    Console.WriteLine($"- Repaired        : {repairedCount:N0}");
    Console.WriteLine($"- Failed          : {failedCount:N0}");

    logger.LogInformation("Repaired CRL blobs -- repaired: {RepairedCount}, failed: {FailedCount}",
      repairedCount, failedCount);
  }


  private async Task findCorruptedCrlsAsync(ChannelWriter<Crl> channelWriter,
      CancellationToken cancellationToken) {

    // Each worker must create its own service scope
    using (var scope = serviceProvider.CreateScope()) {
      var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();
      var blobStorage = scope.ServiceProvider.GetRequiredService<BlobStorage>();

      var query = dbContext.Crls.AsQueryable();
      if (caId != null) {
        query = query.Where(crl => crl.CAId == caId);
      }
      // Newest CRLs are checked first, as they are the most likely to be fetched.
      query = query.OrderByDescending(crl => crl.Id);

      try {
        await foreach (var crl in query.AsAsyncEnumerable().WithCancellation(cancellationToken)) {
          var exists = await blobStorage.ExistsAsync(BlobStorageFolders.Crls, getCrlBlobName(crl));
          if (!exists) {
            await channelWriter.WriteAsync(crl, cancellationToken);
          }
        }
      } catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested) {
        logger.LogError(ex, "Error scanning CRL blobs");
      } finally {
        // Completing the writer lets each ReadAllAsync end once the channel drains. Without this,
        // the workers would wait forever and the wait loop in repairCrlsAsync would never finish.
        channelWriter.Complete();
      }
    }
  }


  private async Task fulfillCrlRepairRequestsAsync(ChannelReader<Crl> channelReader,
      CancellationToken cancellationToken) {

    // On cancellation, ReadAllAsync throws OperationCanceledException. The filter below does not
    // catch it, so the worker task simply ends.
    await foreach (var crl in channelReader.ReadAllAsync(cancellationToken)) {
      try {

        // Each worker must create its own service scope
        using (var scope = serviceProvider.CreateScope()) {
          var blobStorage = scope.ServiceProvider.GetRequiredService<BlobStorage>();

          var crlBytes = await reissueCrlAsync(scope.ServiceProvider, crl, cancellationToken);

          var crlContentDigest = Util.ComputeContentDigest(crlBytes);
          // The rebuilt bytes must match the stored checksum exactly. Otherwise nothing is written
          // and the CRL counts as failed.
          if (crlContentDigest != crl.ContentChecksum) {
            throw new Exception("Content digest mismatch");
          }

          // Checked just before the write, so an abort stops a repair that has been computed but
          // not yet stored.
          cancellationToken.ThrowIfCancellationRequested();

          await blobStorage.PutAsync(BlobStorageFolders.Crls, getCrlBlobName(crl), crlBytes);

          logger.LogWarning(EventIds.CrlBlobRepaired, "Repaired CRL {CrlId} blob with digest {CrlContentDigest}",
            crl.Id, crlContentDigest);

          Interlocked.Increment(ref repairedCount);
        }
      } catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested) {
        logger.LogError(ex, "Error attempting to fix CRL {CrlId} blob", crl.Id);

        Interlocked.Increment(ref failedCount);
      }
    }
  }


  /// <summary>
  /// Leaves the real CRL blob alone and skips the digest check, so the output can be inspected.
  /// FirstAsync throws if no CRL has this id.
  /// </summary>
  private async Task simulateCrlReissueAsync(int crlId) {
    Console.WriteLine($"Simulating repair of CRL {crlId} ...");

    using (var scope = serviceProvider.CreateScope()) {
      var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();
      var blobStorage = scope.ServiceProvider.GetRequiredService<BlobStorage>();

      var crl = await dbContext.Crls.FirstAsync(c => c.Id == crlId);
      var crlBytes = await reissueCrlAsync(scope.ServiceProvider, crl, CancellationToken.None);

      var blobId = Guid.NewGuid();
      await blobStorage.PutAsync(BlobStorageFolders.Temp, blobId, crlBytes);

      Console.WriteLine($"Simulation results saved to temp/{blobId}");
    }
  }


  /// <summary>
  /// The scope's provider is passed in so the repository, blob storage and CA services belong to
  /// the caller's scope.
  /// </summary>
  private async Task<byte[]> reissueCrlAsync(IServiceProvider serviceProvider, Crl crl,
      CancellationToken cancellationToken) {

    var entitiesRepository = serviceProvider.GetRequiredService<EntitiesRepository>();
    var blobStorage = serviceProvider.GetRequiredService<BlobStorage>();
    var caServiceFactory = serviceProvider.GetRequiredService<ICAServiceFactory>();

    var ca = await entitiesRepository.GetRequiredCAAsync(crl.CAId);
    var caService = caServiceFactory.GetService(ca);
    var caCert = await caService.GetCertificateAsync();
    var signatureAlg = CryptoUtil.GetSignatureAlgorithm(caCert, ca.DigestAlgorithm);

    var revokedCerts = await entitiesRepository.Certificates
      .Where(c => c.CAId == crl.CAId)
      .Where(c => (c.DateRevokedUtc != null && crl.DateIssued.UtcDateTime >= c.DateRevokedUtc.Value) ||
                  (c.IsPendingApproval && crl.DateIssued.UtcDateTime >= c.DateEffectiveUtc))
      .ToListAsync(cancellationToken);

    var crlGen = new CrlGenerator();
    crlGen.SetIssuer(caCert);
    // The CRL number becomes its serial number, and the stored issue and expiry dates are reused,
    // so the header matches the original.
    crlGen.SetSerialNumber(new BigInteger(crl.Number));
    crlGen.SetThisUpdate(crl.DateIssued);
    crlGen.SetNextUpdate(crl.DateExpires);
    crlGen.SetSignatureAlgorithm(signatureAlg);
    revokedCerts.ForEach(c => crlGen.AddEntry(BigInteger.Parse(c.SerialNumber), c.GetDateRevoked(timeProvider)));

    var toSignData = crlGen.GenerateToSignBytes();

    // The bytes to be signed are signed through the CA service, which delegates to the CA's key
    // store. The result is then attached as a precomputed signature.
    var signature = await caService.SignDataAsync(toSignData, signatureAlg.DigestAlgorithm,
      cancellationToken);

    crlGen.SetPrecomputedSignature(signature, toSignData);

    var crlPki = crlGen.Generate();
    return crlPki.EncodedValue;
  }


  /// <summary>
  /// Example: Number 42 gives "{CAId}/000042". D6 only sets a minimum width, so numbers with more
  /// than six digits are written in full.
  /// </summary>
  private static string getCrlBlobName(Crl crl) {
    // Note: CRLs are stored with 6 digits (this must not be changed to keep compatibility
    // since CRLs are already stored using this way)
    return $"{crl.CAId}/{crl.Number:D6}";
  }
}
