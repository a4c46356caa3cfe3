/*
 * Reports a Datavalid status and when it was last queried, null if never.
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
