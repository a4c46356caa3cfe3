using Melsano.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Each action is stored by its three-letter Code; keep codes unique and unchanged. Actions
    /// that end in a match combine liveness or ID scan with a face comparison, while Startup is a
    /// utility step only.
    /// </summary>
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
    public enum FaceTecV10SdkActions
    {
        /// <summary>
        /// Utility method
        /// </summary>
        [Code("SRT")]
        Startup = 1,
        /// <summary>
        /// FaceTec Liveness test only
        /// </summary>
        [Code("LVN")]
        Start3DLiveness = 2,
        /// <summary>
        /// FaceTec Liveness test, 3D-3D Face Match
        /// </summary>
        [Code("M3D")]
        Start3DLivenessThen3DFaceMatch = 3,
        /// <summary>
        /// FaceTec ID scan only
        /// </summary>
        [Code("IDO")]
        StartIDScanOnly = 4,
        /// <summary>
        /// FaceTec ID scan, 3D-2D Face Match
        /// </summary>
        [Code("ID3")]
        StartIDScanThen3D2DMatch = 5,
        /// <summary>
        /// FaceTec Liveness test, 3D-2D Face Match
        /// </summary>
        [Code("LID")]
        Start3DLivenessThen3D2DPhotoIDMatch = 6,
        /// <summary>
        /// Official Document Liveness FaceScan
        /// </summary>
        [Code("LOF")]
        StartSecureOfficialIDPhotoCapture = 7
    }
}
