/*
 * The 3D forms of the ABIS enroll and search requests, carrying a FaceMap and an external FaceMap
 * instead of an image.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerAbis3dDbEnrollRequest
        : FaceTecServerAbisRecordInfoRequest
    {
        public byte[] FaceMap { get; set; }
        public byte[] ExternalFaceMap { get; set; }
    }

    /// <summary>
    /// Does not derive from the record info request, so it declares its own GroupName and has no
    /// Identifier.
    /// </summary>
    public class FaceTecServerAbis3dDbSearchRequest
    {
        public byte[] FaceMap { get; set; }
        public byte[] ExternalFaceMap { get; set; }
        public string GroupName { get; set; }
        public int MinMatchLevel { get; set; }
    }
}
