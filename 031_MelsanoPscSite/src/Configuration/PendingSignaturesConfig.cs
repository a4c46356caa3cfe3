/*
 * Holds the conclusion API sender settings for pending signatures.
 */
using Melsano.Psc.Api.Configuration;

namespace Melsano.Psc.Site.Configuration
{
    public class PendingSignaturesConfig
    {
        public ApiSenderConfiguration ConclusionApi { get; set; }
    }

    public static class PendingSignaturesConfigExtensions
    {
        /// <summary>
        /// Returns true only when there is a non-empty Url and, unless the auth type is None, a
        /// non-empty Token; a null ConclusionApi returns false.
        /// </summary>
        public static bool IsConclusionApiConfigured(this PendingSignaturesConfig options)
        {
            return options.ConclusionApi != null &&
                   !string.IsNullOrEmpty(options.ConclusionApi.Url) &&
                   (options.ConclusionApi.AuthType == Api.ApiAuthenticationTypes.None || !string.IsNullOrEmpty(options.ConclusionApi.Token));
        }
    }
}
