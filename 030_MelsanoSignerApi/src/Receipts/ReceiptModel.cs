/*
 * Summarizes one receipt with its id, type, status, optional pending action, the files available
 * and its creation date.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Receipts
{
    /// <summary>
    /// A receipt (service invoice) of an invoice.
    /// </summary>
    public class ReceiptModel
    {
        public Guid Id { get; set; }
        public ReceiptTypes Type { get; set; }
        public ReceiptStatus Status { get; set; }
        /// <summary>
        /// Nullable; left null when no action is pending.
        /// </summary>
        public ReceiptPendingActionTypes? PendingAction { get; set; }
        /// <summary>
        /// HasPdf and HasXml are independent, so a receipt can have either file, both or neither.
        /// </summary>
        public bool HasPdf { get; set; }
        public bool HasXml { get; set; }
        public DateTimeOffset CreationDate { get; set; }
    }
}
