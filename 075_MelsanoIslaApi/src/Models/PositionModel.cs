/*
 * Adds an accuracy value and a timestamp to the latitude and longitude inherited from
 * PositionSummary.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Models
{
    public class PositionModel : PositionSummary
    {
        #region Properties

        [Required]
        public double Accuracy { get; set; }
        [Required]
        public DateTimeOffset Timestamp { get; set; }
        #endregion
    }
}
