/*
 * Benchmarks how fast a key store signs hashes, using a throwaway RSA key. The store name and
 * signature count come from the arguments, or from console prompts when arguments run out. The key
 * is created in the store's root partition, and random hashes of the digest size are generated up
 * front. Only the sign calls are timed. The finally block always tries to remove the key, and
 * prints its parameters when it cannot.
 */
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine.Commands;
using Melsano.Pki;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Melsano.Amplia.Site.Commands;


/// <summary>
/// Benchmark key store speed
/// </summary>
[Command("key-store-benchmark", "Benchmarks key store sign hash operation")]
public class KeyStoreBenchmarkCommand : ICommand {
  /// <summary>
  /// Also the divisor for the progress dots in benchmarkSignAsync, so it aims at about a hundred
  /// dots per run.
  /// </summary>
  private const int DefaultNumberOfSignatures = 100;
  private const int KeyLength = 4096;

  private static readonly DigestAlgorithm DigestAlg = DigestAlgorithm.SHA256;

  private readonly IServiceProvider serviceProvider;
  private readonly IKeyStoreProvider keyStoreProvider;

  /// <summary>
  /// Shared by every getRandomHash call; the hashes only need to be distinct test input of the
  /// right length.
  /// </summary>
  private readonly RandomNumberGenerator randomNumberGenerator;


  public KeyStoreBenchmarkCommand(IServiceProvider serviceProvider, IKeyStoreProvider keyStoreProvider) {
    this.serviceProvider = serviceProvider;
    this.keyStoreProvider = keyStoreProvider;

    this.randomNumberGenerator = RandomNumberGenerator.Create();
  }


  public async Task RunAsync(List<string> args) {
    // Arguments are consumed in order: the first is the store name and the second is the count.
    // With a single argument, only the count is prompted for.
    string keyStoreName = args.Any() ? getStringFromArgs(args) : getStringFromCommandLine("Enter the key store name (or press ENTER to use the default key store):");

    string? numberOfSignaturesStr = args.Any() ? getStringFromArgs(args) : getStringFromCommandLine($"Enter the number of signatures (or press ENTER for {DefaultNumberOfSignatures}):");
    // An empty or missing count falls back to 100; non-numeric text makes int.Parse throw.
    int numberOfSignatures = !string.IsNullOrEmpty(numberOfSignaturesStr) ? int.Parse(numberOfSignaturesStr) : DefaultNumberOfSignatures;

    Console.WriteLine("Fetching key store...");

    var keyStore = keyStoreProvider.FindKeyStore(keyStoreName);

    Console.WriteLine("Fetched key store '" + keyStore.Name + "'");

    Console.WriteLine("Connecting to Root Partition...");

    var csp = await keyStore.ConnectRootAsync();

    Console.WriteLine("Creating RSA Key...");

    var keyName = Guid.NewGuid().ToString();
    // This call sits outside the try, so if creation fails there is no key to clean up and the
    // finally block is skipped.
    var keyStoreParameters = await csp.CreateRSAKeyAsync(keyName, KeyLength);

    try {
      Console.WriteLine("Generating random hashes...");

      var hashes = generateHashes(numberOfSignatures);

      Console.Write($"Signing {numberOfSignatures} hashes...");

      await benchmarkSignAsync(keyStoreName, keyStoreParameters, hashes);

    } finally {
      var keyDeleted = false;

      if (keyStore.SupportsKeyDeletion) {
        try {
          await csp.DeleteKeyAsync(keyStoreParameters);
          keyDeleted = true;

        } catch (Exception ex) {
          Console.WriteLine($"Error deleting key: {ex}");
        }
      }

      // Covers stores without key deletion and failed deletes; the JSON dump gives enough to find
      // and remove the key by hand.
      if (!keyDeleted) {
        Console.WriteLine("Please manually delete key '" + keyName + "' (see key parameters below)");
        Console.WriteLine();
        Console.WriteLine(JsonConvert.SerializeObject(keyStoreParameters, Formatting.Indented));
      }
    }

    Console.WriteLine("Done.");
  }


  private string getStringFromArgs(List<string> args) {
    var arg = args.First();
    // Removing the head shifts the next value to index 0 for the following call.
    args.RemoveAt(0);

    return arg;
  }


  private string? getStringFromCommandLine(string messasge) {
    Console.WriteLine(messasge);
    var str = Console.ReadLine();

    return str;
  }


  private byte[] getRandomHash() {
    var hash = new byte[DigestAlg.ByteLength];
    randomNumberGenerator.GetBytes(hash);

    return hash;
  }

  private List<byte[]> generateHashes(int numberOfSignatures) {
    var hashes = new List<byte[]>();

    for (var i = 0; i < numberOfSignatures; i++) {
      hashes.Add(getRandomHash());
    }

    return hashes;
  }

  private async Task benchmarkSignAsync(string keyStoreName, KeyStoreParameters keyStoreParameters, List<byte[]> hashes) {
    var stopWatch = Stopwatch.StartNew();

    // Example: 250 hashes give 250/100 = 2, so a dot every second signature. 50 hashes give 0,
    // which is raised to 1 so the modulo never divides by zero.
    var onePercent = Math.Max(hashes.Count / DefaultNumberOfSignatures, 1);

    for (var i = 0; i < hashes.Count; i++) {
      if ((i + 1) % onePercent == 0) {
        Console.Write(".");
      }

      // We create a service scope for each signature to avoid
      // problems in the provider (an API HTTP connection for example)
      stopWatch.Stop();
      // The stopwatch is paused here so scope creation and store lookup are excluded from the
      // measured time.
      using (var scope = serviceProvider.CreateScope()) {
        var keyStoreProvider = scope.ServiceProvider.GetRequiredService<IKeyStoreProvider>();

        var keyStore = keyStoreProvider.FindKeyStore(keyStoreName);

        stopWatch.Start();
        var _ = await keyStore.SignHashAsync(keyStoreParameters, hashes[i], 
          DigestAlg.HashAlgorithmName);
        stopWatch.Stop();
      }
    }

    var elapsed = stopWatch.Elapsed;
    // Example: 100 signatures in 30 seconds is 0.5 minutes, which gives 200 signatures per minute.
    var signaturesPerMin = hashes.Count / elapsed.TotalMinutes;

    Console.WriteLine();
    Console.WriteLine();
    Console.WriteLine($"Time to sign {hashes.Count} hashes: {elapsed} ({signaturesPerMin:F2} signatures / min)");
    Console.WriteLine();
  }
}
