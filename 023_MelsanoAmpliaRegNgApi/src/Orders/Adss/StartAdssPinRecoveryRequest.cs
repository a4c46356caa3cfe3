/*
 * Request to start Adss PIN recovery, carrying only the required session State.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders.Adss
{
    public class StartAdssPinRecoveryRequest
    {
        [Required]
        public string State { get; set; }
    }
}
