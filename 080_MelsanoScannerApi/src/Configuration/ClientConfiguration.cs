/*
 * A plain settings holder of optional strings and one trial flag, with no defaults beyond null and
 * false.
 */
namespace Melsano.Scanner.Api.Configuration;

public class ClientConfiguration
{
    public string? RecaptchaSiteKey {get;set;}
    public string? DynamicWebTwainLicense {get;set;}
    public bool DynamicWebTwainTrial {get;set;}
    public string? DynamicWebTwainResourcesUrl {get;set;}
}
