namespace Melsano.Signer.Site.Services;

/// <summary>
/// Information about when and by whom the instance signature certificate was replaced.
/// </summary>
public class InstanceSignatureCertificateReplacementInfo
{
    /// <summary>
    /// Both fields are nullable, so either one may be absent.
    /// </summary>
    public DateTimeOffset? ReplacedAt { get; set; }
    public string ReplacedByAgentName { get; set; }
}
