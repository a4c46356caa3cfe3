/*
 * Authorization deep-link request that adds a required RequestId and RequestVersion to the
 * inherited MobileOS.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.DeepLinks
{
    public class AuthDeepLinkRequest : DeepLinkRequest
    {
        [Required]
        public string RequestId { get; set; }

        [Required]
        public string RequestVersion { get; set; }
    }
}
