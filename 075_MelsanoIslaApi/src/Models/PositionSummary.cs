/*
 * A bare coordinate pair; it is the base of PositionModel and the position type in
 * SignatureInfoSummary.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Models
{
    public class PositionSummary
    {
        #region Properties

        [Required]
        public double Latitude { get; set; }
        [Required]
        public double Longitude { get; set; }
        #endregion
    }
}
