/*
 * Result of comparing two images, with a processing status for each image and a match level.
 */
namespace Melsano.FaceTec.Api.Match
{
    public class FaceTecMatch2d2dResponse : FaceTecBaseResponse
    {
        public ImageProcessingStatusEnumInt Image0ProcessingStatusEnumInt { get; set;  }
        public ImageProcessingStatusEnumInt Image1ProcessingStatusEnumInt { get; set;  }
        public int MatchLevel { get; set;  }
    }
    
    /// <summary>
    /// Zero is the first member, so a status field that is never set reads as a face found with
    /// sufficient quality.
    /// </summary>
    public enum ImageProcessingStatusEnumInt
    {
        FACE_FOUND_WITH_SUFFICIENT_QUALITY = 0,
        INVALID_IMAGE = 1,
        VALID_IMAGE_BUT_DETECTION_ISSUE = 2,
        QUALITY_TOO_LOW = 3,
    }
}
