using System.Security.Cryptography;

namespace Melsano.Spa.Engine.Classes;

/// <summary>
/// Invite claim codes: ten random characters from an alphabet without look-alikes (no 0/O, 1/I/L), stored in
/// upper case; what a person types is read back ignoring case, spaces and dashes.
/// </summary>
public static class ClaimCode
{
    private const string Alphabet = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";
    private const int Length = 10;

    public static string Generate() => RandomNumberGenerator.GetString(Alphabet, Length);

    public static string Parse(string claimCode)
        => new string((claimCode ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
}
