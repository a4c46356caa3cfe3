/*
 * Liveness data with a nullable session id and date, several trail and image URL strings, a Count
 * and flags for bypass availability, bypass and success.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class LivenessModel {
        public Guid? SessionId { get; set; }
        public bool Bypassed { get; set; }
        public string TrailUrl { get; set; }
        public string LegacyTrailUrl { get; set; }
        public string LastImageUrl { get; set; }
        public int Count { get; set; }
        public bool CanBypass { get; set; }
        public bool Succeeded { get; set; }
        public string DocumentCaptureTrailUrl { get; set; }
        public DateTimeOffset? Date { get; set; }
    }
}
