/*
 * Groups video identification results into one object. Face liveness, ID capture status, recording
 * status and captured document fields each have their own class, alongside the session id and an
 * overall nullable Success. The four detail classes are plain holders with no logic, referenced
 * here only from VideoIdentificationData.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class VideoIdentificationData
    {
        public FaceLivenessStatusInfo FaceLivenessStatus { get; set; }
        public IdCaptureStatusInfo IdCaptureStatus { get; set; }
        public RecordingStatusInfo RecordingStatus { get; set; }
        public IdCaptureFieldsInfo IdCaptureFields { get; set; }
        public Guid SessionId { get; set; }
        /// <summary>
        /// Nullable, so the overall outcome can stay unset even when detail sections are filled.
        /// </summary>
        public bool? Success { get; set; }
    }
    
    public class FaceLivenessStatusInfo
    {
        public string Provider { get; set; }
        public bool? Success { get; set; }
        /// <summary>
        /// Non-nullable, so an unset count reads as zero rather than unknown.
        /// </summary>
        public int AttemptCount { get; set; }
    }
    
    public class IdCaptureStatusInfo
    {
        public bool Success { get; set; }
        public bool? MatchedFace { get; set; }
        /// <summary>
        /// Nullable level that sits beside the nullable MatchedFace flag; either may be absent.
        /// </summary>
        public int? MatchedFaceLevel { get; set; }
    }
    
    public class RecordingStatusInfo
    {
        public string Sha256 { get; set; }
        /// <summary>
        /// Nullable double, so a missing duration differs from a duration of zero.
        /// </summary>
        public double? DurationMs { get; set; }
        public bool Processed { get; set; }
        public int? FramesAnalyzedCount { get; set; }
        public double? FramesAverageMatchLevel { get; set; }
        /// <summary>
        /// A separate nullable average from FramesAverageMatchLevel; the two are not derived from
        /// each other here.
        /// </summary>
        public double? FramesAverageNormalizedMatchLevel { get; set; }
    }
    
    public class IdCaptureFieldsInfo
    {
        public string DocumentCountry { get; set; }
        public string DocumentType { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Cpf { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public DateTimeOffset? DateOfIssue { get; set; }
        public DateTimeOffset? DateOfExpiration { get; set; }
    }
}
