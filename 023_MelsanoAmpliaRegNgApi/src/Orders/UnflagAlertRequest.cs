/*
 * Request to unflag an alert, with an optional description of at most 500 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UnflagAlertRequest
    {
        [MaxLength(500)]
        public string Description { get; set; }
    }
}
