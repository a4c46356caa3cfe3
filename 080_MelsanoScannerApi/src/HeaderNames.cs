/*
 * Because this is a const, its value is copied into calling code when that code compiles.
 */
namespace Melsano.Scanner.Api;

public static class HeaderNames
{
    public const string ScanSessionState = "X-Scan-Session-State";
}
