using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Each session type has both a set number and a code; neither may be reused.
    /// </summary>
    public enum BioSessionTypes
    {
        [CodeAttribute("BIO_LVNS")]
        Liveness = 1,
        [CodeAttribute("BIO_ENRL")]
        Enrollment = 2,
        [CodeAttribute("BIO_AUTH")]
        Authentication = 3,
        [CodeAttribute("BIO_IDFN")]
        Identification = 4,
        [CodeAttribute("BIO_IDCP")]
        IdentificationDocumentCapture = 5,
        [CodeAttribute("BIO_IDFM")]
        IdentificationDocumentFaceMatching = 6,
        [CodeAttribute("BIO_VIDF")]
        VideoIdentification = 7
    }
}
