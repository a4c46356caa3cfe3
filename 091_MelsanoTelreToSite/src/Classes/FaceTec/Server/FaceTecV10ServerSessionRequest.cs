using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    /// <summary>
    /// Request sent to the server to process a v10 SDK blob.
    /// </summary>
    public class FaceTecV10ServerSessionRequest
    {
        // REQUIRED - To parse. The Base64 encoded blob received from the SDK. Send directly to native to parse.
        public byte[] RequestBlob { get; set; }

        /// <summary>
        /// History blobs keyed by name; null when there is no history to supply.
        /// </summary>
        public Dictionary<string, byte[]>? HistoryData { get; set; }

        // REQUIRED For Liveness + Match3D3D Only - You must send the user's enrollment FaceMap here as native Base64 data.
        public byte[] FaceMap { get; set; }

        // OPTIONAL - Only used when instantiating the ``FaceTecSessionRequest`` from a Replay
        // Setting to ``true`` disables certain checks(ie, ``Replay Check``), and skips the optional calls that could otherwise be retrieved from a previous Liveness Server(i.e. ``ServerInfo``, ``CallData``) because they already come stored in the ``FaceMap`` itself.If not set, the default value is ``false``.
        public bool IsReplay { get; set; }

        // OPTIONAL - Only used on Fully Managed ReadyForLiveness Only use cases.
        // For temporary use-cases when the FaceTec SDK core has an older iBeta back compat value than the current 81.1.1.884, but when overridding the behavior from the Server is desired.
        // These keys and values must be passed as Strings to be parsed the same way they are parsed from the FaceTec SDK core:
        // LivenessBehavior - int equivalented enum value 0:cSkipLiveness, 1:cSkipLivenessBuiltinWarningDialog, 2:cBuiltinWarningDialog, 3:cBuiltinWarningDialogWithVoice, 4:cVideoForcedSmile, 5:cVideoForcedSmileBuiltinWarningDialog, 6:cVideoForcedSmileBuiltinWarningDialogWithVoice, 7:cSkipUnsuccessfulLivenessFrames, 8: cSkipUnsuccessfulLivenessFrameAtLowLightThreshold, 9:cSkipUnsuccessfulLivenessFrameAtReallyLowLightThreshold, 10: cSkipUnsuccessfulLivenessFrameAtLowLightThresholdBuiltinWarningDialog, 11:cSkipUnsuccessfulLivenessFrameAtReallyLowLightThresholdBuiltinWarningDialog, 18: cVideoForcedSmileBuiltinWarningDialogWithPulse
        // SkipFaceTecAttemptPreselectionDialog - bool
        // IgnorePortraitMode - bool
        // MinLivenessLuminosityRequirement - int
        // ModifyFaceScanValuesForStorageWhenAdapterIncludesDep - bool
        // EnableiBetaBackCompatCoreVersionBehavior - bool
        // AllowResponsesWithPossiblyStaleSharedLaunchInfo - bool
        // TimeDurationToRetrieveEnrollmentPhotFromServer - string(for NSUInteger)
        // SkipLivenessCheckIfEnrollmentExistsWithinTimeDuration - bool
        // MaxNumberOfRetriesForSuccessfulResultButIndeterminateLiveness - integer
        // ModifyFaceScanValuesForStorageWhenAdapterIsPseudoOnline - bool
        // MatchFaceMap - bool
        // UseAdaptiveVerificationPreEnroll - bool
        // Unknown extra keys that are received may be asserted or ignored per API integrator and use case design.
        public List<Classes.FaceTecBehaviorOverrides>? BehaviorOverrides { get; set; }
    }

    /// <summary>
    /// One key/value override; both halves are strings even for boolean or integer settings.
    /// </summary>
    public class FaceTecBehaviorOverrides
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
