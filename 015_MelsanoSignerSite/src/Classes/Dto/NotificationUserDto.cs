/*
 * Holds the details needed to notify one person (user id, e-mail, name, device token, phone,
 * language) and builds them from each kind of participant. Most constructors choose between the
 * participant's own values and the linked user's, then chain into the full constructor. There are
 * two kinds of equality: the Equals override compares identity and contact fields exactly, while
 * EmailRecipientComparer asks only whether the same user is reached at the same address.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto;

public class NotificationUserDto
{
    private sealed class EmailRecipientEqualityComparer : IEqualityComparer<NotificationUserDto>
    {
        public bool Equals(NotificationUserDto x, NotificationUserDto y)
        {
            if (ReferenceEquals(x, y)) return true;
            return x != null && y != null && x.UserId == y.UserId && string.Equals(x.EmailAddress, y.EmailAddress, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(NotificationUserDto obj)
        {
            // Upper-casing the address keeps the hash consistent with the OrdinalIgnoreCase check.
            // A null address is hashed as null, and two null addresses compare equal.
            return HashCode.Combine(obj.UserId, obj.EmailAddress?.ToUpperInvariant());
        }
    }

    /// <summary>
    /// One shared comparer instance for callers that deduplicate recipients.
    /// </summary>
    public static IEqualityComparer<NotificationUserDto> EmailRecipientComparer { get; } = new EmailRecipientEqualityComparer();
    public Guid UserId { get; set; }
    public string EmailAddress { get; set; }
    public string Name { get; set; }
    public string SocialName { get; set; }
    public string MobileDeviceToken { get; set; }
    public string Phone { get; set; }
    public NotificationLanguage? NotificationLanguage { get; set; }
    
    /// <summary>
    /// user.Id must have a value, or reading Value throws. Only id, e-mail and name are set here,
    /// which leaves phone, token, language and social name null.
    /// </summary>
    public NotificationUserDto(ParticipantUserModel user)
    {
        UserId = user.Id.Value;
        EmailAddress = user.Email;
        Name = user.Name;
    }

    /// <summary>
    /// A participant's own e-mail and phone win over the user's account values; the language is
    /// the participant's, else the user's.
    /// </summary>
    public NotificationUserDto(Entities.Signer signer) : this(signer.User.Id, signer.EmailAddress ?? signer.User.EmailAddress, signer.User.Name,
        signer.User.MobileDeviceToken, signer.Phone ?? signer.User.Phone, signer.GetNotificationLanguage(), signer.User.SocialName)
    {
    }

    /// <summary>
    /// Uses the same fallback as the signer constructor: the approver's own e-mail and phone win,
    /// and the language comes from GetNotificationLanguage.
    /// </summary>
    public NotificationUserDto(Approver approver) : this(approver.User.Id, approver.EmailAddress ?? approver.User.EmailAddress, approver.User.Name,
        approver.User.MobileDeviceToken, approver.Phone ?? approver.User.Phone, approver.GetNotificationLanguage(), approver.User.SocialName)
    {
    }

    /// <summary>
    /// Unlike signers and approvers, the language here is taken straight from the user rather than
    /// from the participant.
    /// </summary>
    public NotificationUserDto(SignRuleUser signRuleUser) : this(signRuleUser.User.Id, signRuleUser.EmailAddress ?? signRuleUser.User.EmailAddress, signRuleUser.User.Name,
        signRuleUser.User.MobileDeviceToken, signRuleUser.Phone ?? signRuleUser.User.Phone, signRuleUser.User.NotificationLanguage, signRuleUser.User.SocialName)
    {
    }

    /// <summary>
    /// Follows the sign-rule user pattern: the participant's own e-mail and phone come first, and
    /// the language comes from the user.
    /// </summary>
    public NotificationUserDto(ApproverRuleUser approverRuleUser) : this(approverRuleUser.User.Id, approverRuleUser.EmailAddress ?? approverRuleUser.User.EmailAddress, approverRuleUser.User.Name,
        approverRuleUser.User.MobileDeviceToken, approverRuleUser.Phone ?? approverRuleUser.User.Phone, approverRuleUser.User.NotificationLanguage, approverRuleUser.User.SocialName)
    {
    }

    /// <summary>
    /// Observers fall back only for e-mail; the phone always comes from the user.
    /// </summary>
    public NotificationUserDto(Observer observer) : this(observer.User.Id, observer.EmailAddress ?? observer.User.EmailAddress, observer.User.Name,
        observer.User.MobileDeviceToken, observer.User.Phone, observer.GetNotificationLanguage(), observer.User.SocialName)
    {
    }

    public NotificationUserDto(Entities.User user):this(user.Id, user.EmailAddress, user.Name, user.MobileDeviceToken, user.Phone, user.NotificationLanguage, user.SocialName)
    {
    }

    public NotificationUserDto(Guid userId, string emailAddress, string name, string mobileDeviceToken, string phone, NotificationLanguage? notificationLanguage = null, string? socialName = null)
    {
        UserId = userId;
        EmailAddress = emailAddress;
        Name = name;
        MobileDeviceToken = mobileDeviceToken;
        Phone = phone;
        NotificationLanguage = notificationLanguage;
        SocialName = socialName;
    }

    /// <summary>
    /// Ignores SocialName and NotificationLanguage and compares the e-mail case-sensitively, so two
    /// DTOs that EmailRecipientComparer treats as one can still differ here.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is not NotificationUserDto user)
            return false;

        return
            this.UserId.Equals(user.UserId)
            && this.Name == user.Name
            && this.EmailAddress == user.EmailAddress
            && this.MobileDeviceToken == user.MobileDeviceToken
            && this.Phone == user.Phone;
    }

    /// <summary>
    /// Hashes exactly the five fields that Equals compares.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(UserId, Name, EmailAddress, MobileDeviceToken, Phone);
    }
}
