/*
 * A notification recipient that can also keep the observer it was built from; every constructor
 * passes its participant to the base.
 */
using Observer = Melsano.Signer.Site.Entities.Observer;
using User = Melsano.Signer.Site.Entities.User;

namespace Melsano.Signer.Site.Classes.Dto;

public class NotificationUserObserverDto : NotificationUserDto
{
    public Observer Observer { get; set; }

    public NotificationUserObserverDto(Entities.Signer signer) : base(signer) { }

    public NotificationUserObserverDto(Entities.Approver approver) : base(approver) { }

    public NotificationUserObserverDto(Entities.SignRuleUser signRuleUser) : base(signRuleUser) { }

    /// <summary>
    /// This is the only constructor that sets Observer; the others leave it null.
    /// </summary>
    public NotificationUserObserverDto(Observer observer) : base(observer)
    {
        Observer = observer;
    }

    public NotificationUserObserverDto(Entities.ApproverRuleUser approverRuleUser) : base(approverRuleUser) { }

    /// <summary>
    /// Gives the same values as the base constructor that takes a user.
    /// </summary>
    public NotificationUserObserverDto(User user) : base(user.Id, user.EmailAddress, user.Name, user.MobileDeviceToken, user.Phone, user.NotificationLanguage, user.SocialName) { }
}
