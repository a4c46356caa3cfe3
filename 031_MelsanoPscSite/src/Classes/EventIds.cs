/*
 * Gives each event id name its own fixed number, from 1 to 7.
 */
namespace Melsano.Psc.Site.Classes;

public enum EventIds {

    EmailNotificationFailed = 1,
    OtpClientAutoDeletionFailed = 2,
    InvalidCaptcha = 3,
    GrantIdTokenAlreadyRevoked = 4,
    GrantIdUserDeletionFailed = 5,
    RecurringJobsScheduleFailed = 6,
    OtpClientAlreadyDeleted = 7,
}
