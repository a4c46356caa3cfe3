/*
 * Static properties shared by every caller: domain, license object and homologation flag.
 */
namespace Melsano.WebPkiCore.Api;

public static class CurrentRequest
{
    public static string Domain { get; set; }
    public static object License { get; set; }
    public static bool IsHomologDomain { get; set; }
}
