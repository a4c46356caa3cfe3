/*
 * Identifier check status with an optional time of the last query.
 */
using System;

namespace Melsano.Signer.Api.Users
{
    public class DatavalidIdentifierModel
    {
        public DatavalidIdentifierStatus Status { get; set; }

        public DateTimeOffset? LastQueryDate { get; set; }
    }
}
