/*
 * Nine expiration milestones numbered by position, None 0 through Expired 8, so reordering the
 * members changes their numbers.
 */
namespace Melsano.Signer.Site.Business.Util;

public enum CertificateExpirationMilestoneTypes
{
    None,
    ThreeMonths,
    TwoMonths,
    OneMonth,
    ThreeWeeks,
    TwoWeeks,
    OneWeek,
    LastWeekDay,
    Expired
}
