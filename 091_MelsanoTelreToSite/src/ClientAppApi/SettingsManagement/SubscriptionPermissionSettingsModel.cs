/*
 * Holds two nullable permission flags for a subscription, read and written through
 * SubscriptionPermissionSettingsController.
 */
namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class SubscriptionPermissionSettingsModel
    {
        public bool? CanPerformBioSessions { get; set; }
        public bool? CanUseVideoIdentifications { get; set; }
    }
}
