/*
 * Image processing outcomes as integers; the sufficient-quality case is zero, so an unset value
 * reads as success.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Match
{
    public enum ImageProcessingStatusEnumInt
    {
        FACE_FOUND_WITH_SUFFICIENT_QUALITY = 0,
        INVALID_IMAGE = 1,
        VALID_IMAGE_BUT_DETECTION_ISSUE = 2,
        QUALITY_TOO_LOW = 3
    }
}
