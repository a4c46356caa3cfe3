namespace Melsano.Signer.Site.Services;

/// <summary>
/// The stored contents of the instance signature certificate.
/// </summary>
public class InstanceSignatureCertificateEntry
{
    public byte[] Pfx { get; set; }
    public string ProtectedPassword { get; set; }
    public byte[] Certificate { get; set; }

    public int? KeyEntryCount { get; set; }

    /// <summary>
    /// The replacement fields describe the last replacement, and each one may be null.
    /// </summary>
    public DateTimeOffset? ReplacedAt { get; set; }
    public Guid? ReplacedByAgentId { get; set; }
    public string ReplacedByAgentName { get; set; }
}
