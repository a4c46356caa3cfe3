/*
 * Describes one document in a signing session, pairing the original file with an optional signed
 * file.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs
{
    public class TelrivikDocumentData
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> Metadata { get; set; }
        public TelrivikFile File { get; set; }
        public TelrivikFile SignedFile { get; set; }
        public TelrivikStampOptions? StampOptions { get; set; }

        /// <summary>
        /// True only when SignedFile and its Content are both non-null.
        /// </summary>
        public bool IsSigned() => SignedFile?.Content != null;
    }
}
