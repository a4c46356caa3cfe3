/*
 * Asks for signature history over a time span, shaped like GetSignaturesInfoRangeRequest: a
 * required From and an optional To.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Isla.Api.Requests
{
    public class SignaturesHistoryRequest
    {
        #region Properties

        [Required]
        public DateTimeOffset From { get; set; }
        public DateTimeOffset? To { get; set; }

        #endregion
    }
}
