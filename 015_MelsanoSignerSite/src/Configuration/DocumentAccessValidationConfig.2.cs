/*
 * Document access validation options: off by default, not required on every access, and
 * EmailAddress as the default validation type.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{
    public class DocumentAccessValidationConfig
    {
        public bool Enabled { get; set; }

        public bool RequireForEveryDocumentAccess { get; set; } = false;

        public DocumentAccessValidationType DefaultValidationType { get; set; } = DocumentAccessValidationType.EmailAddress;
    }
}
