/*
 * Records which terms version was accepted, when, with offset, and a terms hash string.
 */
using System;

namespace Melsano.Signer.Api.Signature
{
    public class EvidenceConsentModel
    {
        public string Version { get; set; }

        public DateTimeOffset AcceptedAt { get; set; }

        public string TermsSha256 { get; set; }
    }
}
