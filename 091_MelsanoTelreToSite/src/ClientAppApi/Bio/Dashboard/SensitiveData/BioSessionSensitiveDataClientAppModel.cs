/*
 * Models that carry a bio session's sensitive data as URLs: a face image, a document's front,
 * back, face-crop and file URLs, and a single blob URL. The attempt model adds document data, raw
 * attempt data and a decision to the base face-and-document shape.
 */
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes;
using Swashbuckle.AspNetCore.Annotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;

public class BioSensitiveFaceDataModel
{
    public string ImageUrl { get; set; }
}

public class BioSensitiveIdentificationDocumentDataModel
{
    public string FrontImageUrl { get; set; }
    public string BackImageUrl { get; set; }
    public string FaceCropImageUrl { get; set; }
    public string FileUrl { get; set; }
}

public class BioSessionDataBlobSensitiveDataModel
{
    public string Url { get; set; }
}

public class BioSessionSensitiveDataModel
{
    public BioSensitiveFaceDataModel Face { get; set; }
    public BioSensitiveIdentificationDocumentDataModel Document { get; set; }
}

/// <summary>
/// Inherits Face and Document from the base model. IdScanAttemptData is typed as object, so its
/// serialized shape is whatever runtime object is assigned to it.
/// </summary>
public class FaceTecAttemptSensitiveDataModel : BioSessionSensitiveDataModel
{
    public FaceTecDocumentData FaceTecDocumentData { get; set; }
    public object IdScanAttemptData { get; set; }
    public FaceTecIdScanDecisionMetadata IdScanDecision { get; set; }
}
