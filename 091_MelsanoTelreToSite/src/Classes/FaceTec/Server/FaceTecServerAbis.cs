/*
 * Requests to enroll a 2D face image into an ABIS group under an identifier, and to search a group
 * for an image with a minimum match level.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Server
{
    public class FaceTecServerAbis2dDbEnrollRequest
        : FaceTecServerAbisRecordInfoRequest
    {
        public byte[] Image { get; set; }
    }

    public class FaceTecServerAbis2dDbSearchRequest
    {
        public byte[] Image { get; set; }
        public string GroupName { get; set; }
        public int MinMatchLevel { get; set; }
    }
}
