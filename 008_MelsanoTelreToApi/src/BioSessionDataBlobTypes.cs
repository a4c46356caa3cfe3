/*
 * Kinds of data blob a biometric session can store, each with a CodeAttribute code. FaceImage is 1
 * and the next five count up implicitly to ResultReport at 6, so the first new value is 7.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    public enum BioSessionDataBlobTypes
    {
        [CodeAttribute("FACE_IMG")]
        FaceImage = 1,
        [CodeAttribute("DOC_IMG")]
        IdentificationDocumentImage,
        [CodeAttribute("IDVF_IMG")]
        FaceIdentityVerificationImage,
        [CodeAttribute("VDI_QCHV")]
        VideoIdentificationQualityCheckVideo,
        [CodeAttribute("VDI_PCFR")]
        VideoIdentificationProcessedFrame,
        [CodeAttribute("RST_RPRT")]
        ResultReport,

        // Names another version of the site gives (aliases keep the code of the value they name; new
        // values continue the numbering).
        [CodeAttribute("FACE_IMG")]
        LivenessFaceImage = FaceImage,
        /// <summary>
        /// LivenessFaceImage and LastCapturedFace both equal FaceImage, so ToString on that value
        /// cannot be relied on to return a particular one of the three names.
        /// </summary>
        [CodeAttribute("FACE_IMG")]
        LastCapturedFace = FaceImage,
        [CodeAttribute("DOC_IMG")]
        IdentificationDocument = IdentificationDocumentImage,
        [CodeAttribute("IDVF_IMG")]
        IdentityVerificationFaceImage = FaceIdentityVerificationImage,
        [CodeAttribute("IDVF_PRP")]
        IdentityVerificationPreparedFace = 7,
        [CodeAttribute("SUBJ_IMG")]
        SubjectFaceImage = 8,
    }
}
