namespace Melsano.Signer.Api
{
    /// <summary>
    /// Filter certificates by expiration date.
    /// </summary>
    public enum CertificateFilter
    {
        /// <summary>
        /// Only certificates that are already expired.
        /// </summary>
        Expired,
        /// <summary>
        /// Only certificates expiring within the next 24 hours.
        /// </summary>
        ExpiringInOneDay,
        /// <summary>
        /// Only certificates expiring in the next 7 days.
        /// </summary>
        ExpiringInSevenDays,
        // Members the site uses that this version lacked (appended).
        NextDay,
        NextWeek,
        Overdue
    }
}
