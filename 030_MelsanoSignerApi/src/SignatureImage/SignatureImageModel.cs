/*
 * Stored signature image settings: a display name, an image ticket, alignment and signer-info
 * flags, and an optional SubscriptionId.
 */
using System;

namespace Melsano.Signer.Api.SignatureImage {
    public class SignatureImageModel {
        public string Name { get; set; }
        public TicketModel ImageTicket { get; set; }
        public bool AlignTextOnMiddle { get; set; }
        public bool ShowSignerInformation { get; set; }
        public Guid? SubscriptionId { get; set; }
    }
}
