using System.Collections.Generic;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Rules on document kinds the site applies (health documents: one signer, no electronic
    /// signature, no editing, the health note stamped at signing).
    /// </summary>
    public static class DocumentTypeExtensions
    {
        /// <summary>
        /// The health document kinds. This version of DocumentTypes (CLOUDHUB, ICP_Brasil_Telrivik)
        /// holds none, so no document is a health document.
        /// </summary>
        private static readonly HashSet<DocumentTypes> healthTypes = new HashSet<DocumentTypes>();

        public static bool IsHealthType(this DocumentTypes? type) => type.HasValue && healthTypes.Contains(type.Value);
    }
}
