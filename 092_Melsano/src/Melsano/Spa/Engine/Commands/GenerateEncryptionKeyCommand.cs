using System.Security.Cryptography;

namespace Melsano.Spa.Engine.Commands;

/// <summary>
/// Prints a new random 256-bit key in Base64, for the setting General:EncryptionKey.
/// </summary>
[Command("generate-encryption-key", "Generates a random key for the setting General:EncryptionKey")]
public class GenerateEncryptionKeyCommand : ICommand
{
    public Task RunAsync(List<string> args)
    {
        Console.WriteLine(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        return Task.CompletedTask;
    }
}
