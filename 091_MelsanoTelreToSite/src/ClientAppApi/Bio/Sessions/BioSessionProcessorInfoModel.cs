/*
 * Mutable data holder for a bio session's type and trusted origin, plus optional face-to-document
 * matching, liveness provider and document provider settings, which stay null until set.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Sessions;

public class BioSessionProcessorInfoModel {
    public BioSessionTypes SessionType { get; set; }

    public string TrustedOrigin { get; set; }

    public bool? MatchFaceToDocument { get; set; }

    public FaceLivenessProviders? FaceLivenessProvider { get; set; }

    public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }

}
