/*
 * Describes one stored file; the nullable EnvelopeStartPage and NumberPages give its page span
 * inside an envelope where known.
 */
using System;

namespace Melsano.Signer.Api.Documents
{
    public class DocumentFileModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsSigned { get; set; }

        public bool IsEnvelopePart { get; set; }

        public int? EnvelopeStartPage { get; set; }

        public int? NumberPages { get; set; }

        public string MimeType { get; set; }

        public string Filename { get; set; }

        public DateTimeOffset CreationDate { get; set; }
    }
}
