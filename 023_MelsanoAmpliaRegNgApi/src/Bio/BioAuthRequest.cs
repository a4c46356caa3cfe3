/*
 * Holds one biometric sample as raw bytes, with its content type, its biometric type, and an
 * optional finger and hand.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Bio
{
    public class BioAuthRequest
    {
        public byte[] Content { get; set; }
        public string ContentType { get; set; }
        public BioTypes Type { get; set; }
        public FingerTypes? Finger { get; set; }
        public HandTypes? Hand { get; set; }
    }
}
