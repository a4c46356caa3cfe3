using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Numbers after FaceImage count up from 1, so keep members in order.
    /// </summary>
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
        ResultReport
    }
}
