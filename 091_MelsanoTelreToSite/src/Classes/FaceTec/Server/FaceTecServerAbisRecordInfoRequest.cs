/*
 * Holds the identifier and group that the ABIS enroll requests inherit. Also defines the FaceMap
 * export request and response, and the request to match a FaceMap to a 2D portrait.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerAbisRecordInfoRequest
    {
        public string Identifier { get; set; }
        public string GroupName { get; set; }
    }

    public class FaceTecServerExportFaceMapRequest
    {
        public byte[] FaceMap { get; set; }
        public string PublicKey { get; set; }
    }

    public class FaceTecServerExportFaceMapResponse
        : BaseFaceTecServerResponse
    {
        /// <summary>
        /// Nullable, so a response with no exported FaceMap leaves it null.
        /// </summary>
        public byte[]? ExportedFaceMapBase64 { get; set; }
    }

    public class FaceTecServerMatch3d2dFacePortraitRequest
    {
        public byte[] Image { get; set; }
        public byte[] FaceMap { get; set; }
        public int MinMatchLevel { get; set; }
    }
}
