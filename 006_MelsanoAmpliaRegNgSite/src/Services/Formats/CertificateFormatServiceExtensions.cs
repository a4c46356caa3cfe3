/*
 * Turns a state code into its display name using the service's States map, and returns the code
 * itself when the map has no entry for it.
 */
using Melsano.AmpliaRegNg.Api.Addresses;

namespace Melsano.AmpliaRegNg.Site.Services.Formats;

public static class CertificateFormatServiceExtensions
{
    public static string GetStateName(this ICertificateFormatService service, string code)
    {
        if (service.States.TryGetValue(code, out StateModel state))
            return state.Name;
        return code;
    }
}
