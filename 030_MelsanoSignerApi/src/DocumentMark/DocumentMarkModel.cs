using System;

namespace Melsano.Signer.Api.DocumentMark
{
    /// <summary>
    /// A mark of a document as the API shows it (written from the site's converter).
    /// </summary>
    public class DocumentMarkModel
    {
        public Guid Id { get; set; }
        public DocumentMarkType Type { get; set; }
        public bool IsPrePositioned { get; set; }
        public bool IsAutoPositioned { get; set; }
        public bool IsReadyToBeStamped { get; set; }
        public bool IsStampedOnCMS { get; set; }
        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public int? PageNumber { get; set; }
        public double? FontSize { get; set; }
        public TicketModel ImageTicket { get; set; }
        public Guid? SignRuleUserId { get; set; }
        public Guid? FlowActionId { get; set; }
    }
}
