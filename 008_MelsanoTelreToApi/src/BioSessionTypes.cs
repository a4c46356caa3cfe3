/*
 * Kinds of biometric session, numbered 1 to 7 with a CodeAttribute code each. Every later member
 * is an alias equal to one of these that repeats its code, so no numeric value is added.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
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
        VideoIdentification = 7,

        // Names another version of the site gives (aliases keep the code of the value they name; new
        // values continue the numbering).
        [CodeAttribute("BIO_LVNS")]
        FaceLiveness = Liveness,
        /// <summary>
        /// Four names share Liveness's value 1, so parsing any of them yields 1, and a switch can
        /// label that value only once.
        /// </summary>
        [CodeAttribute("BIO_LVNS")]
        FaceSdk = Liveness,
        [CodeAttribute("BIO_LVNS")]
        Liveness3d = Liveness,
        [CodeAttribute("BIO_LVNS")]
        FaceSdk3dLivenessAndDocument = Liveness,
        [CodeAttribute("BIO_ENRL")]
        Enrollment3d = Enrollment,
        [CodeAttribute("BIO_AUTH")]
        AuthenticateFace = Authentication,
        [CodeAttribute("BIO_AUTH")]
        Match3d3d = Authentication,
        [CodeAttribute("BIO_IDCP")]
        IdCapture = IdentificationDocumentCapture,
        [CodeAttribute("BIO_IDCP")]
        FaceSdkDocumentOnly = IdentificationDocumentCapture,
    }
}
