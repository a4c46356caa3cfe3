namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Terms of use update notices (NotifyJob): who gets them, the page size of the user lists written
/// to batch files, and the pause between batches.
/// </summary>
public class TermsOfUseConfig
{
    /// <summary>
    /// Only users with a role in some organization get the notice (on-premises installations).
    /// </summary>
    public bool SendTermsOfUseUpdateOnlyToSubscriptionUsers { get; set; }

    /// <summary>
    /// Users per batch file (the job's example pages by 1000).
    /// </summary>
    public int MaxItemsRetrievedFromDatabase { get; set; } = 1000;

    /// <summary>
    /// Minutes between one batch file's job and the next.
    /// </summary>
    public int ProcessingDelayInMinutes { get; set; } = 1;
}
