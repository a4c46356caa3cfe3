/*
 * Starting PIN recovery needs only a non-empty state string.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class StartAdssPinRecoveryRequest
    {
        [Required]
        public string State { get; set; }
    }
}
