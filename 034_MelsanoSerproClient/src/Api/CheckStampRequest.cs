/*
 * Pairs a list of document objects with a Timestamp holding Base64 text, as a request body.
 */
using System.Collections.Generic;

namespace Melsano.SerproClient.Api
{
    public class CheckStampRequest
    {
        public List<object> Document { get; set; }
        public Timestamp Timestamp { get; set; }
    }
}
