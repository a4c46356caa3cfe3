/*
 * Carries a required start and end DateTime, named as UTC values, for filtering by date range.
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
