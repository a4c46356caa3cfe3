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
        LowMatch = 4
    }
}
