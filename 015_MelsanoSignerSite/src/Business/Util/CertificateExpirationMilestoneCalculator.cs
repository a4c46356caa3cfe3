using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Business.Util;

public class CertificateExpirationMilestone
{
    public CertificateExpirationMilestoneTypes Type { get; set; }
    public int DaysRemaining { get; set; }
    public string? Token { get; set; } = null;
    public InstanceSignatureCertificateWarningLevels WarningLevel { get; set; } = InstanceSignatureCertificateWarningLevels.None;
}

/// <summary>
/// Encapsulates the milestone calculation logic used to determine how close
/// the server-side signature certificate is to its <c>ValidityEnd</c>.
/// </summary>
/// <remarks>
/// <para>
/// The routine is pure: it never reads the wall clock directly and never mutates any
/// state, so it can be exercised by passing fixed <c>DateTimeOffset</c> instances.
/// The day count uses date-only truncation on both endpoints, while expiration
/// itself is decided on the full instants.
/// </para>
/// </remarks>
public static class CertificateExpirationMilestoneCalculator
{
    /// <summary>
    /// Months are fixed 30-day blocks, not calendar months, so M3 ends at 90 days.
    /// </summary>
    public const int ThreeMonthsInDays = 3 * 30;
    public const int TwoMonthsInDays = 2 * 30;
    public const int OneMonthInDays = 30;
    public const int ThreeWeeksInDays = 3 * 7;
    public const int TwoWeeksInDays = 2 * 7;
    public const int OneWeekInDays = 7;

    /// <summary>
    /// Computes which milestone the supplied validity end sits at relative to a
    /// reference instant.
    /// </summary>
    /// <param name="validityEnd">
    /// The instant at which the signature certificate stops being valid.
    /// </param>
    /// <param name="now">
    /// The reference instant.
    /// </param>
    /// <returns>
    /// A <see cref="CertificateExpirationMilestone"/> describing the milestone at
    /// which the certificate currently sits.
    /// </returns>
    public static CertificateExpirationMilestone Compute(DateTimeOffset validityEnd, DateTimeOffset now, InstanceSignatureCertificateSources source)
    {
        CertificateExpirationMilestone milestone = Compute(validityEnd, now);

        // A certificate from an HSM keeps its day count but never gets a milestone, a token or a
        // warning level.
        if (source == InstanceSignatureCertificateSources.Hsm)
        {
            return build(
                CertificateExpirationMilestoneTypes.None,
                milestone.DaysRemaining,
                null,
                InstanceSignatureCertificateWarningLevels.None
            );
        }

        return milestone;
    }

    public static CertificateExpirationMilestone Compute(DateTimeOffset validityEnd, DateTimeOffset now)
    {
        // This counts whole calendar days, with each endpoint truncated in its own offset. From
        // 23:00 one evening to 01:00 the next morning counts as 1 day, though only two hours pass.
        int remainingDays = (validityEnd.Date - now.Date).Days;

        // Expiry is decided on the full instants. On the last day, before the expiry hour,
        // remainingDays is 0 and the token is D0, not EXP-D0.
        if (validityEnd <= now)
        {
            return build(
                CertificateExpirationMilestoneTypes.Expired,
                remainingDays,
                getExpiredToken(Math.Max(0, -remainingDays)),
                InstanceSignatureCertificateWarningLevels.Critical
            );
        }
        else if (remainingDays < OneWeekInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.LastWeekDay,
                remainingDays,
                $"D{remainingDays}",
                InstanceSignatureCertificateWarningLevels.Danger
            );
        }
        else if (remainingDays == OneWeekInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.OneWeek,
                remainingDays,
                "W1",
                InstanceSignatureCertificateWarningLevels.Danger
            );
        }
        else if (remainingDays <= TwoWeeksInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.TwoWeeks,
                remainingDays,
                "W2",
                InstanceSignatureCertificateWarningLevels.Warning
            );
        }
        else if (remainingDays <= ThreeWeeksInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.ThreeWeeks,
                remainingDays,
                "W3",
                InstanceSignatureCertificateWarningLevels.Warning
            );
        }
        else if (remainingDays <= OneMonthInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.OneMonth,
                remainingDays,
                "M1",
                InstanceSignatureCertificateWarningLevels.Warning
            );
        }
        else if (remainingDays <= TwoMonthsInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.TwoMonths,
                remainingDays,
                "M2",
                InstanceSignatureCertificateWarningLevels.Info
            );
        }
        else if (remainingDays <= ThreeMonthsInDays)
        {
            return build(
                CertificateExpirationMilestoneTypes.ThreeMonths,
                remainingDays,
                "M3",
                InstanceSignatureCertificateWarningLevels.Info
            );
        }
        else
        {
            // No milestone is approaching.
            return build(
                CertificateExpirationMilestoneTypes.None,
                remainingDays,
                null,
                InstanceSignatureCertificateWarningLevels.None
            );
        }
    }

    /// <summary>
    /// Weeks are whole and rounded down: 15 days gives EXP-W2, while 6 days gives EXP-D6.
    /// </summary>
    private static string getExpiredToken(int daysSinceExpiration)
    {
        // Weeks while the certificate has been expired for at least one full week (>= 7 days),
        // days for the sub-week grace period (< 7 days).
        return daysSinceExpiration >= OneWeekInDays
            ? $"EXP-W{daysSinceExpiration / OneWeekInDays}"
            : $"EXP-D{daysSinceExpiration}";
    }

    private static CertificateExpirationMilestone build(
        CertificateExpirationMilestoneTypes type,
        int daysRemaining,
        string? token,
        InstanceSignatureCertificateWarningLevels warningLevel
    )
    {
        return new CertificateExpirationMilestone
        {
            Type = type,
            DaysRemaining = daysRemaining,
            Token = token,
            WarningLevel = warningLevel
        };
    }
}
