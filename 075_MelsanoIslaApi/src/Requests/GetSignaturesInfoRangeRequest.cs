/*
 * Asks for signature records in a time range; From is required, while To is nullable and may be
 * left out.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Requests
{
    public class GetSignaturesInfoRangeRequest
    {
        #region Properties

        [Required]
        public DateTimeOffset From { get; set; }
        public DateTimeOffset? To { get; set; }

        #endregion
    }
}
