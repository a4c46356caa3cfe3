/*
 * Kinds of binary data stored for a bio session, numbered 1 to 6 with a Code string each: face,
 * document and verification images, video identification video and frames, and a result report.
 */
using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    public enum BioSessionDataBlobTypes
    {
        [Code("FACE_IMG")]
        FaceImage = 1,
        [Code("DOC_IMG")]
        IdentificationDocumentImage = 2,
        [Code("IDVF_IMG")]
        FaceIdentityVerificationImage = 3,
        [Code("VDI_QCHV")]
        VideoIdentificationQualityCheckVideo = 4,
        [Code("VDI_PCFR")]
        VideoIdentificationProcessedFrame = 5,
        [Code("RST_RPRT")]
        ResultReport = 6,
    }
}
