/*
 * Link row between a DocumentGroup and a Document, with an integer Position alongside the pair.
 */
using System;

namespace Melsano.Signer.Site.Entities
{
    public class DocumentGroupDocument
    {
        public Guid DocumentGroupId { get; set; }
        public DocumentGroup DocumentGroup { get; set; }

        public Guid DocumentId { get; set; }
        public Document Document { get; set; }

        public int Position { get; set; }
    }
}
