/*
 * Base deep-link request carrying the MobileOS, which is marked RequiredNonDefault.
 */
using Melsano.DataAnnotations;

namespace Melsano.Psc.Api.DeepLinks
{
    public class DeepLinkRequest
    {
        [RequiredNonDefault]
        public MobileOS MobileOS { get; set; }
    }
}
