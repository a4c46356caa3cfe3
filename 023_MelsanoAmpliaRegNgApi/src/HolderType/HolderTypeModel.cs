/*
 * Detailed holder type: the summary fields plus certificate-type summaries, the confirmation flag
 * and both document-type lists. Here the lists are named RequiredDocumentTypes and
 * OptionalDocumentTypes, while the request uses RequiredDocumentsTypes and OptionalDocumentsTypes.
 */
using System.Collections.Generic;
using Melsano.AmpliaRegNg.Api.CertificateTypes;

namespace Melsano.AmpliaRegNg.Api.HolderType
{
    public class HolderTypeModel : HolderTypeSummary
    {
        public List<CertificateTypeSummary> CertificateTypes { get; set; }
        public bool ConfirmationRequired { get; set; }
        public List<string> RequiredDocumentTypes { get; set; }
        public List<string> OptionalDocumentTypes { get; set; }
    }
}
