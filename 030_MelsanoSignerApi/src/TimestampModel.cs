/*
 * One timestamp's display name, generation time and validity window, each a DateTimeOffset that
 * keeps its offset.
 */
using System;

namespace Melsano.Signer.Api
{
    public class TimestampModel
    {
        public string DisplayName { get; set; }

        public DateTimeOffset GenTime { get; set; }

        public DateTimeOffset ValidityStart { get; set; }

        public DateTimeOffset ValidityEnd { get; set; }
    }
}
