using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Numbers are explicit, so a stored value keeps its meaning if members are reordered.
    /// </summary>
    public enum DocumentFaceMatchingFailures
    {
        [CodeAttribute("BAD_FIMG")]
        BadFaceImage = 1,

        [CodeAttribute("BAD_DIMG")]
        BadDocumentImage = 2,

        [CodeAttribute("NO_MATCH")]
        NoMatch = 3,

        [CodeAttribute("LOW_MTCH")]
        LowMatch = 4,

        // Names another version of the site gives (aliases keep the code of the value they name; new
        // values continue the numbering).
        [CodeAttribute("BAD_FIMG")]
        SubjectPortraitNonProcessable = BadFaceImage,
        [CodeAttribute("BAD_FIMG")]
        FaceNotDetected = BadFaceImage,
        [CodeAttribute("BAD_DIMG")]
        DocumentPortraitNonProcessable = BadDocumentImage,
        [CodeAttribute("BAD_DIMG")]
        DocumentNotRecognized = BadDocumentImage,
        [CodeAttribute("NO_MATCH")]
        NoMatchObtained = NoMatch,
        [CodeAttribute("LOW_MTCH")]
        FaceMatchingFailed = LowMatch,
        [CodeAttribute("LOW_MTCH")]
        MatchLevelBelowMinimum = LowMatch,
    }
}
