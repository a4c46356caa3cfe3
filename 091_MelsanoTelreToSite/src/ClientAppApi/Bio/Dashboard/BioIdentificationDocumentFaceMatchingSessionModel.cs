/*
 * Dashboard view of a face-to-document matching session: the provider, ids of the face image, face
 * map and document, the required minimum match level, the nullable resulting level, and an
 * optional failure.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioIdentificationDocumentFaceMatchingSessionModel : BioSessionModel
    {
        public IdentificationDocumentFaceMatchingProviders? Provider { get; set; }
        public Guid? SubjectFaceImageId { get; set; }
        public Guid? FaceMapId { get; set; }
        public Guid? IdentificationDocumentId { get; set; }
        public int MinMatchLevel { get; set; }
        public int? ResultMatchLevel { get; set; }
        public DocumentFaceMatchingFailures? Failure { get; set; }
    }
}
