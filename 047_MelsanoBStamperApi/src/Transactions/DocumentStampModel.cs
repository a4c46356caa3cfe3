/*
 * Describes one document inside BatchDocumentStampModel.Children by its Guid, its SHA2 and SHA3
 * hash strings and an optional name.
 */
using System;

namespace Melsano.BStamper.Api.Transactions
{
    public class DocumentStampModel
    {
        public Guid Id { get; set; }
        public string? Sha2 { get; set; }
        public string? Sha3 { get; set; }
        public string? DocumentName { get; set; }
    }
}
