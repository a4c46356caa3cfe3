/*
 * Extends the notification recipient with an Observer reference that only the Observer constructor
 * sets; every other constructor hands its source to the base and leaves Observer null.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto
{
    /// <summary>
    /// User data for notificationUser observer
    /// </summary>
    public class NotificationUserObserverDto : NotificationUserDto
    {
        /// <summary>
        /// Ignored by the inherited Equals and GetHashCode, so this instance equals a plain
        /// NotificationUserDto with the same five fields.
        /// </summary>
        public Observer Observer { get; set; }

        public NotificationUserObserverDto(Entities.Signer signer) : base(signer) { }

        public NotificationUserObserverDto(Approver approver) : base(approver) { }

        public NotificationUserObserverDto(SignRuleUser signRuleUser) : base(signRuleUser) { }

        public NotificationUserObserverDto(Observer observer) : base(observer)
        {
            Observer = observer;
        }

        public NotificationUserObserverDto(ApproverRuleUser approverRuleUser) : base(approverRuleUser) { }

        public NotificationUserObserverDto(User user) : base(
            user.Id,
            user.EmailAddress,
            user.Name,
            user.MobileDeviceToken,
            user.Phone,
            user.NotificationLanguage) { }
    }
}
