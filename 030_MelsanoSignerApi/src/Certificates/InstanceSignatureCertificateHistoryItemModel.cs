/*
 * One entry in a certificate history list: an integer record Id, the Guid of the entry it
 * concerns, the action, when and by whom, and an optional replacement time.
 */
using System;

namespace Melsano.Signer.Api.Certificates;

public class InstanceSignatureCertificateHistoryItemModel
{
    public InstanceSignatureCertificateHistoryItemModel()
    {
    }

    public int Id { get; set; }
    public Guid EntryId { get; set; }
    public InstanceSignatureCertificateHistoryActions Action { get; set; }
    public DateTimeOffset Date { get; set; }
    public string AgentName { get; set; }
    public DateTimeOffset? ReplacedAt { get; set; }
    public bool IsActive { get; set; }
    public string ThumbprintSha256 { get; set; }
}
