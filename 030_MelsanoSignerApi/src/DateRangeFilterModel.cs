/*
 * Request filter that bounds a query between a start and an end moment, both marked required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api
{
    public class DateRangeFilterModel
    {
        [Required]
        public DateTime StartDateUtc { get; set; }

        [Required]
        public DateTime EndDateUtc { get; set; }
    }
}
